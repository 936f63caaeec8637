/*
 * Single-line display models numbered 1 to 7. None is zero, so a default value matches no model.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum SingleLineDisplayModelInfo : int
    {
        TagHl980 = 1,
        PolycompGtxStatic = 2,
        LedSynergyLumin = 3,
        E2000 = 4,
        Sigma3000 = 5,
        Alge = 6,
        Sigma3000Tcp = 7
    }
}
