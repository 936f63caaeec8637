/*
 * Turns TyreType flag combinations into display text for the compound and the location.
 */
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Extensions
{
    public static class TyreTypeExtensions
    {
        public static string ToTypeString(this TyreType tyreType)
        {
            // Compound precedence is Dry, then Wet, then Practice, so Dry|Practice gives "Dry". A
            // value with no compound flag, such as Unknown or Front alone, gives an empty string.
            if (tyreType.HasFlag(TyreType.Dry))
            {
                return "Dry";
            }
            if (tyreType.HasFlag(TyreType.Wet))
            {
                return "Wet";
            }
            if (tyreType.HasFlag(TyreType.Practice))
            {
                return "Practice";
            }

            return "";
        }

        public static string ToLocationString(this TyreType tyreType)
        {
            // Front wins over Rear, so Front|Rear|Wet (value 11) gives "Front", and no location
            // flag gives an empty string.
            if (tyreType.HasFlag(TyreType.Front))
            {
                return "Front";
            }
            if (tyreType.HasFlag(TyreType.Rear))
            {
                return "Rear";
            }

            return "";
        }

        /// <summary>
        /// Uses the same precedence as ToLocationString but returns "F" or "R" instead.
        /// </summary>
        public static string ToLocationCode(this TyreType tyreType)
        {
            if (tyreType.HasFlag(TyreType.Front))
            {
                return "F";
            }
            if (tyreType.HasFlag(TyreType.Rear))
            {
                return "R";
            }

            return "";
        }
    }
}
