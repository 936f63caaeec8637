/*
 * Maps a RaceClass to a ClassInfo by copying its id, code and name. Called on null, it throws
 * NullReferenceException.
 */
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Extensions
{
    public static class ClassExtensions
    {
        public static ClassInfo ToRaceClassInfo(this RaceClass cls)
        {
            return new ClassInfo
            {
                ClassId = cls.RaceClassId,
                ClassCode = cls.RaceClassCode,
                ClassName = cls.RaceClassName
            };
        }
    }
}
