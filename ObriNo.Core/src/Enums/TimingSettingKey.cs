/*
 * Keys for stored timing settings, numbered in hex from 0x00 to 0x1D in declaration order with no
 * gaps, so a new key would take 0x1E. DisplayAdvance is zero, so an unset key value reads as
 * DisplayAdvance.
 */
namespace ObriNo.Core.Enums
{
    public enum TimingSettingKey
    {
        DisplayAdvance = 0x00,
        X2Server = 0x01,
        X2UserName = 0x02,
        X2Password = 0x03,
        Mode = 0x04,
        PlayBeep = 0x05,
        BeepVolume = 0x06,
        IgnoreKartTimeout = 0x07,
        ShowTransponderMap = 0x08,
        EnableMaintenance = 0x09,
        ShowClockWhenIdle = 0x0A,
        ShowWeather = 0x0B,
        BumperReportFooterText = 0x0C,
        AutoResetClockOnFalseStart = 0x0D,
        TimingButtonsStyle = 0x0E,
        ShowNotificationsPanel = 0x0F,
        ClockStartMode = 0x10,
        PrivenexServerAddress = 0x11,
        PhotocellMatchThreshold = 0x12,
        DetailViewState = 0x13,
        ShowPrivateReleases = 0x14,
        MasterTimingAddress = 0x15,
        TimingName = 0x16,
        DecoderTimeSyncMode = 0x17,
        AutoStartFromPhotocell = 0x18,
        InitialSetupComplete = 0x19,
        EnableTkzExport = 0x1A,
        TkzBucketName = 0x1B,
        TkzAccessKey = 0x1C,
        TkzSecret = 0x1D
    }
}
