namespace ObriNo.Core.Enums
{
    /// <summary>
    /// Byte-backed way a kart was linked to a competitor; None (0) means unassigned.
    /// </summary>
    public enum KartAssignmentType : byte
    {
        None = 0,
        Manual = 1,
        FirstLoopPassing = 2,

        /// <summary>
        /// A template's "not chosen": the caller's default applies.
        /// </summary>
        Blank = None
    }
}
