/*
 * Gives the image path for an item type; tyres pick an image from their compound flags.
 */
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Extensions
{
    public static class ItemTypeExtensions
    {
        public static string Image(this ItemType itemType, TyreType tyreType)
        {
            if (itemType == ItemType.Tyre)
            {
                // Flags are tested in the order Dry, Wet, Practice, so Dry|Wet gets the dry image.
                // Unknown or location-only values fall through to the dry image.
                if (tyreType.HasFlag(TyreType.Dry))
                {
                    return "/Images/tyredry.png";
                }
                if (tyreType.HasFlag(TyreType.Wet))
                {
                    return "/Images/tyrewet.png";
                }
                if (tyreType.HasFlag(TyreType.Practice))
                {
                    return "/Images/tyrepractice.png";
                }

                return "/Images/tyredry.png";
            }

            // The lower-cased enum name forms the file name, so ScrutineeringCard gives
            // "/Images/scrutineeringcard.png", and renaming a member changes its path.
            return "/Images/" + itemType.ToString().ToLower() + ".png";
        }
    }
}
