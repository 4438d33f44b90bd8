/*
 * Lists four reset kinds; Prestige is the enum's default zero value.
 */
namespace ExponentialIdle
{
    public enum ResetType
    {
        Prestige,
        Supremacy,
        Graduation,
        FullReset
    }
}
