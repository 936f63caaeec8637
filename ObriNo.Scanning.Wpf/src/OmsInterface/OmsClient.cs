/*
 * Keeps a local queue of tyre, chassis, engine and scrutineering-card registration changes as rows
 * in the TmsMessage table and uploads them to a remote OMS web API from a background loop. It also
 * reads event lists, event details and tyre registrations from that API, or an event from a local
 * JSON file. The register, update and delete calls only insert rows inside a transaction under the
 * shared DbLock and then set an auto-reset signal. The loop started by the constructor wakes on
 * that signal or every minute, claims the pending rows, sends each one through Send and writes the
 * outcome back to its row.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ObriNo.Core;
using ObriNo.Core.Extensions;
using ObriNo.Core.Infrastructure;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Models.Import;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.OmsInterface
{
	public class OmsClient : IOmsClient
	{
		static OmsClient()
		{
			//hack to bypass certificate check
			ServicePointManager.ServerCertificateValidationCallback +=
				(sender, certificate, chain, sslPolicyErrors) =>
				{
					HttpWebRequest httpWebRequest = sender as HttpWebRequest;

					if (httpWebRequest != null)
					{
						if (httpWebRequest.Address.DnsSafeHost.EndsWith(".staging-oms.example", StringComparison.OrdinalIgnoreCase))
							return true;
					}

					return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
				};
		}

		private readonly ILogger _logger;
		private readonly IDb _database;
		private readonly IMessenger _messenger;
		private readonly OmsImportMapper _mapper = new OmsImportMapper();
		/// <summary>
		/// Milliseconds, so 30 * 1000 gives 30 seconds; this is the timeout of the HttpClient that
		/// ProcessQueue creates for each pass over the queue.
		/// </summary>
		private const int Timeout = 30 * 1000;
		private readonly JsonSerializer _serializer;
		/// <summary>
		/// Auto-reset, so each Set releases one WaitOne and then clears. Several Sets before the
		/// loop waits count as one wake-up, and nothing is lost because the loop fetches every
		/// pending row at once.
		/// </summary>
		private readonly AutoResetEvent _queueSignal = new AutoResetEvent(false);

		public OmsClient(ILogger logger, IDb database, IMessenger messenger)
		{
			_logger = logger;
			_database = database;
			_messenger = messenger;
			// This serializer writes the queued message bodies and is used again in Send; the read
			// methods build their own serializers without this resolver.
			_serializer = new JsonSerializer {ContractResolver = new UnderscoreMappingResolver()};

			// Starts the endless queue loop, and then resets rows left in the states 2 and 5,
			// setting the signal if any rows were reset.
			Task.Factory.StartNew(async () => await ProcessQueue(), TaskCreationOptions.LongRunning);
			Task.Run(async () => await ResetAbortedMessages());
		}

		/// <summary>
		/// True only when settings exist and both the base URI and the token are non-blank; the
		/// other methods check only that settings are non-null.
		/// </summary>
		public bool IsConfigured()
		{
			lock (_database.DbLock)
			{
				var settings = _database.GetAppSettings();
				return settings != null && !String.IsNullOrWhiteSpace(settings.OmsBaseUri) && !String.IsNullOrWhiteSpace(settings.OmsAuthToken);
			}
		}

		public Task<IEnumerable<ImportEvent>> FindEvents(DateTime from, DateTime to)
		{
			// Turns the event-based WebClient completion into a task, so callers can await the
			// download.
			var source = new TaskCompletionSource<IEnumerable<ImportEvent>>();
			try
			{
				AppSettings settings;

				lock (_database.DbLock)
				{
					settings = _database.GetAppSettings();
					if (settings == null)
						throw new Exception("OMS settings have not been configured");
				}

				using (var tempClient = new WebClient())
				{
					tempClient.Headers.Add("Authorization", "Token token=" + settings.OmsAuthToken);
					tempClient.Encoding = System.Text.Encoding.UTF8;
					// Reading args.Result rethrows a failed download wrapped in
					// TargetInvocationException; the catch below unwraps it, so the task faults
					// with the underlying error.
					tempClient.DownloadStringCompleted += (sender, args) =>
					{
						try
						{
							var serializer = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore };

							using (var tr = new StringReader(args.Result))
							{
								using (var r = new JsonTextReader(tr))
								{
									var results = serializer.Deserialize<IEnumerable<OmsEventInfo>>(r);

									// A JSON null gives an empty sequence. Select is lazy, so the
									// mapper runs again each time the returned sequence is
									// enumerated.
									var events = results == null
										? Enumerable.Empty<ImportEvent>()
										: results.Select(e => _mapper.Map(e));

									source.SetResult(events);
								}
							}
						}
						catch (TargetInvocationException ex)
						{
							source.SetException(ex.InnerException ?? ex);
						}
						catch (Exception ex)
						{
							source.SetException(ex);
						}
					};
					// Both dates are formatted as yyyy-MM-dd, so any time of day in from or to is
					// dropped from the query.
					var uri = String.Format("{0}/api/v1/events.json?from={1:yyyy-MM-dd}&to={2:yyyy-MM-dd}",
											settings.OmsBaseUri, from, to);
					tempClient.DownloadStringAsync(new Uri(uri), "GET");
				}
			}
			catch (Exception ex)
			{
				// Setup failures, such as missing settings or a malformed URI, fault the returned
				// task instead of throwing to the caller.
				source.SetException(ex);
			}

			return source.Task;
		}

		public Task<OmsEventWrapper> ImportEvent(int omsEventId)
		{
			var result = new TaskCompletionSource<OmsEventWrapper>();
			string uri;

			try
			{
                AppSettings settings;

				lock (_database.DbLock)
				{
					settings = _database.GetAppSettings();
					if (settings == null)
						throw new Exception("TMS settings have not been configured");
				}

				uri = String.Format("{0}/api/v1/events/{1}", settings.OmsBaseUri, omsEventId);
				using (var tempClient = new GzipWebClient())
				{
					tempClient.Headers.Add("Authorization", "Token token=" + settings.OmsAuthToken);
					tempClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
					tempClient.Encoding = System.Text.Encoding.UTF8;
					tempClient.DownloadStringCompleted += (sender, args) =>
					{
						try
						{
							var serializer = new JsonSerializer()
							{
								NullValueHandling = NullValueHandling.Ignore,
								DateFormatHandling = DateFormatHandling.IsoDateFormat
							};

							using (var tr = new StringReader(args.Result))
							{
								using (var r = new JsonTextReader(tr))
								{
									var eventInfo = serializer.Deserialize<OmsEventWrapper>(r);
									// The request URI is stored on the result so that later code
									// can see where the event came from.
									if (eventInfo != null)
										eventInfo.ImportUri = uri;

									result.SetResult(eventInfo);
								}
							}
						}
						catch (TargetInvocationException ex)
						{
							result.SetException(ex.InnerException ?? ex);
						}
						catch (Exception ex)
						{
							result.SetException(ex);
						}
					};
					tempClient.DownloadStringAsync(new Uri(uri), "GET");
				}
			}
			catch (Exception ex)
			{
				result.SetException(ex);
			}

			return result.Task;
		}

		public Task<OmsTyresWrapper> ImportEventTyres(int omsEventId)
		{
			var result = new TaskCompletionSource<OmsTyresWrapper>();
			string uri;

			try
			{
                AppSettings settings;

				lock (_database.DbLock)
				{
					settings = _database.GetAppSettings();
					if (settings == null)
						throw new Exception("TMS settings have not been configured");
				}

				uri = String.Format("{0}/api/v1/tyre_registrations", settings.OmsBaseUri);
				using (var tempClient = new GzipWebClient())
				{
					tempClient.Headers.Add("Authorization", "Token token=" + settings.OmsAuthToken);
					tempClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
					tempClient.Encoding = System.Text.Encoding.UTF8;
					tempClient.DownloadStringCompleted += (sender, args) =>
					{
						try
						{
							var serializer = new JsonSerializer()
							{
								NullValueHandling = NullValueHandling.Ignore,
								DateFormatHandling = DateFormatHandling.IsoDateFormat
							};

							using (var tr = new StringReader(args.Result))
							{
								using (var r = new JsonTextReader(tr))
								{
									var tyres = serializer.Deserialize<OmsTyresWrapper>(r);
									// As with ImportEvent, the request URI is stored on the
									// result.
									if (tyres != null)
										tyres.ImportUri = uri;

									result.SetResult(tyres);
								}
							}
						}
						catch (TargetInvocationException ex)
						{
							result.SetException(ex.InnerException ?? ex);
						}
						catch (Exception ex)
						{
							result.SetException(ex);
						}
					};
					tempClient.DownloadStringAsync(new Uri(uri), "GET");
				}
			}
			catch (Exception ex)
			{
				result.SetException(ex);
			}

			return result.Task;
		}

		/// <summary>
		/// Runs synchronously, so the returned task is already complete or faulted when the method
		/// returns.
		/// </summary>
		public Task<OmsEventWrapper> ImportEventFromFile(string filePath)
		{
			var result = new TaskCompletionSource<OmsEventWrapper>();
			try
			{
				var serializer = new JsonSerializer()
				{
					NullValueHandling = NullValueHandling.Ignore,
					DateFormatHandling = DateFormatHandling.IsoDateFormat
				};

				using (var tr = new StreamReader(File.OpenRead(filePath)))
				{
					using (var r = new JsonTextReader(tr))
					{
						var eventInfo = serializer.Deserialize<OmsEventWrapper>(r);
						if (eventInfo != null)
							eventInfo.ImportFile = filePath;

						result.SetResult(eventInfo);
					}
				}
			}
			catch (Exception ex)
			{
				result.SetException(ex);
			}

			return result.Task;
		}

		/// <summary>
		/// Only queues a POST row; the returned task is complete before any upload happens, and the
		/// upload itself runs later on the queue loop.
		/// </summary>
		public Task RegisterTyre(OmsTyreInfo tyreHistory)
		{
			lock (_database.DbLock)
			{
				using (var db = _database.Database())
				{
					try
					{
						db.BeginTransaction();
						var sb = new System.Text.StringBuilder();
						using (TextWriter tw = new StringWriter(sb))
						{
							using (var sw = new JsonTextWriter(tw))
							{
								_serializer.Serialize(sw, tyreHistory);
							}
						}

						db.Insert("TmsMessage", "Id", false, new TmsMessage
						{
							Id = CombGuid.NewGuid(),
							Uri = "/api/v1/tyre_registrations",
							Body = sb.ToString(),
							Method = "POST",
							MessageType = MapMessageType(tyreHistory),
							Status = OmsMessageStatus.Queued,
							QueuedTime = DateTime.UtcNow,
						});

						db.CompleteTransaction();
						// The signal is set only after the commit, so the woken loop can already
						// read the new row.
						_queueSignal.Set();
					}
					catch (Exception e)
					{
						_logger.Error("Error queuing message", e);
						db.AbortTransaction();
						// Rethrowing here makes the exception escape synchronously from the call,
						// rather than faulting the returned task.
						throw;
					}
				}
			}

			return Task.FromResult(true);
		}

		/// <summary>
		/// All rows share one transaction, so a failure on any item aborts every insert. Empty
		/// input still commits and sets the signal.
		/// </summary>
		public Task RegisterTyres(IEnumerable<OmsTyreInfo> tyreHistories)
		{
			lock (_database.DbLock)
			{
				using (var db = _database.Database())
				{
					try
					{
						db.BeginTransaction();
						foreach (var tyreHistory in tyreHistories)
						{
							var sb = new System.Text.StringBuilder();
							using (TextWriter tw = new StringWriter(sb))
							{
								using (var sw = new JsonTextWriter(tw))
								{
									_serializer.Serialize(sw, tyreHistory);
								}
							}

							db.Insert("TmsMessage", "Id", false, new TmsMessage
							{
								Id = CombGuid.NewGuid(),
								Uri = "/api/v1/tyre_registrations",
								Body = sb.ToString(),
								Method = "POST",
								MessageType = MapMessageType(tyreHistory),
								Status = OmsMessageStatus.Queued,
								QueuedTime = DateTime.UtcNow,
							});
						}

						db.CompleteTransaction();
						_queueSignal.Set();
					}
					catch (Exception e)
					{
						_logger.Error("Error queuing message", e);
						db.AbortTransaction();
						throw;
					}
				}
			}

			return Task.FromResult(true);
		}

		public Task UpdateTyre(OmsTyreInfo tyreHistory)
		{
			lock (_database.DbLock)
			{
				using (var db = _database.Database())
				{
					try
					{
						db.BeginTransaction();
						UpdateTyreInTransaction(tyreHistory, db);
						db.CompleteTransaction();
						_queueSignal.Set();
					}
					catch (Exception e)
					{
						_logger.Error("Error queuing message", e);
						db.AbortTransaction();
						throw;
					}
				}
			}

			return Task.FromResult(true);
		}

		/// <summary>
		/// The caller owns the transaction on db, because this method neither begins nor completes
		/// it. The body is built from an ExpandoObject holding only the chosen fields, so the PUT
		/// carries a subset of OmsTyreInfo with some values adjusted.
		/// </summary>
		public void UpdateTyreInTransaction(OmsTyreInfo tyreHistory, Database db)
		{
			var sb = new System.Text.StringBuilder();
			using (TextWriter tw = new StringWriter(sb))
			{
				using (var sw = new JsonTextWriter(tw))
				{
					dynamic newTyreHistory = new ExpandoObject();
					newTyreHistory.TmsEventId = tyreHistory.TmsEventId;
					// A non-positive id becomes -1; for example 0 or -3 is sent as -1, while 12
					// stays 12.
					newTyreHistory.TmsCompetitorId = tyreHistory.TmsCompetitorId > 0 ? tyreHistory.TmsCompetitorId : -1;
					newTyreHistory.CompetitorName = tyreHistory.CompetitorName;
					newTyreHistory.RaceNumber = tyreHistory.CompetitorNumber;
					newTyreHistory.LicenseNumber = tyreHistory.Licence;
					newTyreHistory.TyreType = tyreHistory.TyreType;
					newTyreHistory.ItemType = tyreHistory.ItemType;
					newTyreHistory.Unregistered = tyreHistory.Unregistered;
					// The timestamp is sent only for unregistered items and is null otherwise.
					newTyreHistory.UnregisteredTimestamp = tyreHistory.Unregistered ? tyreHistory.UnregisteredTimestamp : null;
					newTyreHistory.Restricted = tyreHistory.Restricted;
					newTyreHistory.RestrictionGroupId = tyreHistory.RestrictionGroupId;

					_serializer.Serialize(sw, newTyreHistory);
				}
			}

			db.Insert("TmsMessage", "Id", false, new TmsMessage
			{
				Id = CombGuid.NewGuid(),
				Uri = "/api/v1/tyre_registrations/" + tyreHistory.TyreHistoryId,
				Body = sb.ToString(),
				Method = "PUT",
				MessageType = MapMessageType(tyreHistory),
				Status = OmsMessageStatus.Queued,
				QueuedTime = DateTime.UtcNow,
			});

			_queueSignal.Set();
		}

		/// <summary>
		/// Queues a DELETE with no Body. Send therefore gets a null body, which is not a string, so
		/// it goes through the serializer.
		/// </summary>
		public Task DeleteTyre(Guid tyreHistoryId, ItemType itemType)
		{
			lock (_database.DbLock)
			{
				using (var db = _database.Database())
				{
					try
					{
						db.BeginTransaction();

						db.Insert("TmsMessage", "Id", false, new TmsMessage
						{
							Id = CombGuid.NewGuid(),
							Uri = "/api/v1/tyre_registrations/" + tyreHistoryId,
							Method = "DELETE",
							MessageType = MapMessageType(itemType),
							Status = OmsMessageStatus.Queued,
							QueuedTime = DateTime.UtcNow,
						});

						db.CompleteTransaction();

						_queueSignal.Set();
					}
					catch (Exception e)
					{
						_logger.Error("Error queuing message", e);
						db.AbortTransaction();
						throw;
					}
				}
			}

			return Task.FromResult(true);
		}

		private Task ResetAbortedMessages()
		{
			lock (_database.DbLock)
			{
				using (var db = _database.Database())
				{
					try
					{
						db.BeginTransaction();
						// Moves rows in states 2 and 5 back to 1, which is one of the two values
						// ProcessQueue picks up. Errors are logged and not rethrown, because this
						// runs from the constructor on a background task.
						var rows = db.Execute("UPDATE TmsMessage SET Status=1 WHERE Status IN (2,5)");
						db.CompleteTransaction();
						if (rows > 0)
							_queueSignal.Set();
					}
					catch (Exception e)
					{
						_logger.Error("Error resetting qborted messages", e);
						db.AbortTransaction();
					}
				}
			}

			return Task.FromResult(true);
		}

		/// <summary>
		/// Each pass waits, claims the pending rows in one transaction, sends them outside the lock
		/// one at a time, and saves each result in its own transaction, so the database lock is
		/// never held during network calls.
		/// </summary>
		private async Task ProcessQueue()
		{
			while (true)
			{
				// WaitOne returns false after 60 seconds without a signal; the queue is still
				// scanned then, but TmsUploadProcessing is sent only on a real signal.
				if (_queueSignal.WaitOne(60000))
					_messenger.Send(new TmsUploadProcessing());

				var successCounter = 0;
				var failCounter = 0;
				List<TmsMessage> messages;
				lock (_database.DbLock)
				{
					using (var db = _database.Database())
					{
						try
						{
							db.BeginTransaction();
							// Rows in states 1 and 4 are marked Processing inside the same
							// transaction that reads them, so a later pass does not pick them up
							// again while they are being sent.
							messages = db.Fetch<TmsMessage>("SELECT * FROM TmsMessage WHERE Status IN (1,4)");
							foreach (var message in messages)
							{
								message.Status = OmsMessageStatus.Processing;
								db.Update("TmsMessage", "Id", new { message.Id, message.Status });
							}
							db.CompleteTransaction();
						}
						catch (Exception e)
						{
							db.AbortTransaction();
							_logger.Error("Error reading message queue", e);
							// The continue skips sending for this pass, and the loop goes back to
							// waiting.
							continue;
						}
					}
				}

				using (var client = new HttpClient {Timeout = TimeSpan.FromMilliseconds(Timeout)})
				{
					var i = 0;
					foreach (var message in messages)
					{
						var passed = false;
						// Stays "Success" unless a catch below replaces it; this string becomes
						// the row's WebStatus.
						var webStatus = WebExceptionStatus.Success.ToString();
						Exception e = null;
						try
						{
							await Send(client, message.Uri, message.Body, message.Method, message.MessageType);
							passed = true;
						}
						catch (HttpRequestException httpEx)
						{
							// Transport failures keep the WebException status name, for example
							// the name of a timeout or a name-resolution failure, so the row
							// records why the connection failed.
							var webEx = httpEx.InnerException as WebException;
							if (webEx != null)
							{
								webStatus = webEx.Status.ToString();
								e = webEx;
							}
							else
							{
								webStatus = WebExceptionStatus.UnknownError.ToString();
								e = httpEx;
							}
						}
						catch (OmsException omsEx)
						{
							e = omsEx;
							// Records the HTTP code; for example, a 404 response gives
							// "UnknownError:404".
							webStatus = string.Format("{0}:{1}", WebExceptionStatus.UnknownError, (int)omsEx.StatusCode);
						}
						catch (AggregateException ex)
						{
							e = ex.InnerException;
							webStatus = WebExceptionStatus.UnknownError.ToString();
							_logger.Error("Error sending queued message " + message.Id, ex.InnerException);
							
						}
						catch (Exception ex)
						{
							e = ex;
							webStatus = WebExceptionStatus.UnknownError.ToString();
							_logger.Error("Error sending queued message " + message.Id, ex);
						}

						lock (_database.DbLock)
						{
							using (var db = _database.Database())
							{
								try
								{
									db.BeginTransaction();
									// Attempts are counted before the check, so the first three
									// failures leave the row Failed and retryable, and the fourth
									// makes it Aborted.
									message.NumberOfAttempts++;
									message.WebStatus = webStatus;
									if (passed)
									{
										message.Status = OmsMessageStatus.Complete;
										message.UploadCompleted = DateTime.UtcNow;
										successCounter++;
									}
									else
									{
										message.Status = message.NumberOfAttempts < 4
											? OmsMessageStatus.Failed
											: OmsMessageStatus.Aborted;
										message.LastUploadAttempt = DateTime.UtcNow;
										message.LastError = FormatLastError(e);
										failCounter++;
									}
									db.Update("TmsMessage", "Id", message);
									db.CompleteTransaction();
								}
								catch (Exception e1)
								{
									_logger.Error("Error Updating message state for message " + message.Id, e1);
									db.AbortTransaction();
								}
							}
						}

						// Reports progress after the messages at index 0, 10, 20 and so on; the
						// check below sends one more message at the end of any pass that handled
						// at least one row.
						if (i % 10 == 0)
							_messenger.Send(new TmsUploadProcessed());
						i++;
					}
				}

				if (successCounter > 0 || failCounter > 0)
					_messenger.Send(new TmsUploadProcessed());
			}
		}

		/// <summary>
		/// A null error gives ""; otherwise the result is the message, with the inner message
		/// appended in brackets when there is one, as in "outer [inner]".
		/// </summary>
		private static string FormatLastError(Exception lastError)
		{
			if (lastError == null)
				return "";
			return lastError.InnerException == null
				? lastError.Message
				: lastError.Message + " [" + lastError.InnerException.Message + "]";
		}

		/// <summary>
		/// Throws on every failure after logging it, so ProcessQueue decides between retry and
		/// abort. A non-success response becomes an OmsException that keeps its status code.
		/// </summary>
		public async Task Send(HttpClient httpClient, string uriString, object body, string method, OmsMessageType messageType)
		{
			var uri = default(Uri);
			try
			{
                AppSettings settings;

				lock (_database.DbLock)
				{
					settings = _database.GetAppSettings();
					if (settings == null)
						throw new Exception("OMS settings have not been configured");
				}

				// Adds a slash only when the path lacks one, so "api/v1/x" and "/api/v1/x" both
				// give the base URI followed by "/api/v1/x".
				uri = new Uri(settings.OmsBaseUri + (uriString.StartsWith("/") ? uriString : "/" + uriString));

				HttpMethod httpMethod;
				switch (method)
				{
					case "PUT":
						httpMethod = HttpMethod.Put;
						break;
					case "DELETE":
						httpMethod = HttpMethod.Delete;
						break;
					case "POST":
						httpMethod = HttpMethod.Post;
						break;
					default:
						throw new Exception("Unknown method " + method);
				}
				// Queued rows store their body as JSON text, which is sent as it is; any other
				// object, including null, is serialized first.
				var bodyText = body as string;
				string json;
				if (bodyText != null)
					json = bodyText;
				else
				{
					var sb = new System.Text.StringBuilder();
					using (TextWriter tw = new StringWriter(sb))
					{
						using (var sw = new JsonTextWriter(tw))
						{
							_serializer.Serialize(sw, body);
						}
					}

					json = sb.ToString();
				}

				using (var requestMsg = new HttpRequestMessage(httpMethod, uri))
				{
					requestMsg.Headers.Add("Authorization", "Token token=" + settings.OmsAuthToken);
					requestMsg.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
					
					var response = await httpClient.SendAsync(requestMsg);

					if (response != null)
					{
						var status = response.StatusCode;
						if (!response.IsSuccessStatusCode)
						{
							var responseBody = await response.Content.ReadAsStringAsync();
							// When the response body looks like a JSON error object it becomes the
							// exception message as it is; otherwise the message names the status,
							// for example "Non-success status returned NotFound (404)".
							if (responseBody.Contains("\"error\":"))
								throw new OmsException(responseBody, status);
							throw new OmsException(string.Format("Non-success status returned {0} ({1})", status, (int)status), status);
						}
					}
				}
			}
			catch (HttpRequestException ex)
			{
				_logger.Error(String.Format("Error sendig message to '{0}'", uri), ex);
				throw;
			}
			catch (AggregateException aggEx)
			{
				// Logs and throws the exception from Unwrap when it yields one, and the aggregate
				// itself otherwise.
				var ex = aggEx.Unwrap();
				_logger.Error(String.Format("Error sendig message to '{0}'", uri), ex ?? aggEx);
				throw (ex ?? aggEx);
			}
			catch (Exception ex)
			{
				_logger.Error(String.Format("Error sendig message to '{0}'", uri), ex);
				throw;
			}
		}

		/// <summary>
		/// Carries the HTTP status of a rejected request, so ProcessQueue can write its numeric
		/// code into WebStatus.
		/// </summary>
		private class OmsException : Exception
		{
			public OmsException(string message, HttpStatusCode statusCode)
				:base(message)
			{
				StatusCode = statusCode;
			}

			public HttpStatusCode StatusCode { get; }
		}

		private static OmsMessageType MapMessageType(OmsTyreInfo tyreHistory)
		{
			return MapMessageType(tyreHistory.ItemType);
		}

		/// <summary>
		/// Any item type not listed here maps to OmsMessageType.Unknown.
		/// </summary>
		private static OmsMessageType MapMessageType(ItemType itemType)
		{
			switch (itemType)
			{
				case ItemType.Tyre:
					return OmsMessageType.TyreUsage;
				case ItemType.Chassis:
					return OmsMessageType.ChassisUsage;
				case ItemType.Engine:
					return OmsMessageType.EngineUsage;
				case ItemType.ScrutineeringCard:
					return OmsMessageType.ScrutineeringCard;
				default:
					return OmsMessageType.Unknown;
			}
		}
	}
}
