// Stands in for FastReport.Net: the report settings that Program saves and restores.
namespace FastReport.Utils
{
    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }
}
