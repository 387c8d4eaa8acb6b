/*
 * Plain holder for configuration values with no logic or validation: a secret, an issuer, a
 * validity period in hours, several API URLs, a reporting path, super-user credentials, a session
 * length in minutes, a logging flag and a default language.
 */
namespace PantheonRA.WebApi
{
    public class AppSettings
    {
        public string Secret { get; set; }
        public string Issuer { get; set; }
        public int TokenValidityHours { get; set; }
        public string WFApiUrl { get; set; }
        public string WFApiUrl2 { get; set; }

        public string EdgarApiUrl { get; set; }
        public string EdgarHostOneApiUrl { get; set; }

        public string FiscalUrl { get; set; }
        public string PaNewsApiUrl { get; set; }
        public string ReportingPath { get; set; }
        public string SuperUserName { get; set; }
        public string SuperUserPassword { get; set; }
        public int SessionMinutes { get; set; }
        public bool LogPaas { get; set; }
        public string DefaultLanguage { get; set; }
    }
}
