/*
 * Checks WindsorServiceLocator resolution contexts and the logger facility on a Castle Windsor
 * container. Container adds the facility and then registers Worker with a chosen lifestyle, and
 * the facility supplies the ILogger that Worker's constructor takes. The tests cover transient
 * resolve and release, a singleton surviving a context's disposal, and logger names checked
 * through a log4net memory appender.
 */
using System;
using System.Linq;
using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using log4net.Appender;
using log4net.Config;
using ObriNo.Core.Infrastructure;
using ObriNo.Core.Infrastructure.Logging;
using Xunit;

namespace ObriNo.Tests.Core
{
    public class WindsorTests
    {
        /// <summary>
        /// Worker records its own disposal so the tests can see whether a release or a context
        /// disposal reached it.
        /// </summary>
        public class Worker : IDisposable
        {
            public Worker(ILogger logger)
            {
                Logger = logger;
            }

            public ILogger Logger { get; }

            public bool Disposed { get; private set; }

            public void Dispose() => Disposed = true;
        }

        private static IWindsorContainer Container(LifestyleType lifestyle = LifestyleType.Transient)
        {
            var container = new WindsorContainer();
            container.AddFacility<PrivenexLoggerFacility>();
            container.Register(Component.For<Worker>().LifeStyle.Is(lifestyle));
            return container;
        }

        [Fact]
        public void TheLocatorResolvesAndReleases()
        {
            using (var container = Container())
            {
                var locator = new WindsorServiceLocator(container);
                var context = locator.CreateResolutionContext();

                var worker = context.Resolve<Worker>();
                // A transient lifestyle gives a new instance on each resolve, whether through the
                // generic or the Type overload.
                Assert.NotSame(worker, context.Resolve(typeof(Worker)));

                context.Release(worker);
                Assert.True(worker.Disposed);
                // Releasing disposes the worker and also drops the container's tracking of it, so
                // the container no longer holds the instance.
                Assert.False(container.Kernel.ReleasePolicy.HasTrack(worker));
            }
        }

        [Fact]
        public void DisposingAContextLeavesASingletonToTheContainer()
        {
            using (var container = Container(LifestyleType.Singleton))
            {
                var context = new WindsorServiceLocator(container).CreateResolutionContext();
                var worker = context.Resolve<Worker>();

                // Disposing a context does not dispose a singleton; the container keeps it until
                // the container itself is disposed.
                context.Dispose();
                Assert.False(worker.Disposed);
            }
        }

        [Fact]
        public void AComponentGetsALoggerNamedAfterItOrAfterTheGivenName()
        {
            var appender = new MemoryAppender();
            // The appender is attached to the repository of the assembly that holds Log4NetLogger,
            // so messages from component loggers land in it.
            BasicConfigurator.Configure(LoggerManagerRepository(), appender);

            using (var container = Container())
            {
                var context = new WindsorServiceLocator(container).RootResolutionContext;
                context.Resolve<Worker>().Logger.Info("by type");
                // The anonymous object supplies a loggerName argument, which replaces the default
                // logger name for this resolve.
                context.Resolve<Worker>(new { loggerName = "Named" }).Logger.Info("by name");
            }

            var events = appender.GetEvents();
            // Without a given name the logger is named after the component's full type name.
            Assert.Equal(typeof(Worker).FullName, events.Single(e => e.RenderedMessage == "by type").LoggerName);
            Assert.Equal("Named", events.Single(e => e.RenderedMessage == "by name").LoggerName);
        }

        private static log4net.Repository.ILoggerRepository LoggerManagerRepository()
        {
            return log4net.LogManager.GetRepository(typeof(Log4NetLogger).Assembly);
        }
    }
}
