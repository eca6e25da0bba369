using DevExpress.XtraReports.UI;

namespace TorroNix.Reports
{
    /// <summary>
    /// The sheet of a user's second factor (German): server, user, the authenticator link and key
    /// from the record InitTwoFactorModel hands in (fields server, UserName, Url, Key); plain labels, one per line.
    /// </summary>
    internal class de_2fa : XtraReport
    {
        public de_2fa()
        {
            var detail = new DetailBand { Name = "Detail", HeightF = 200F };
            detail.Controls.AddRange(new XRControl[]
            {
                new XRLabel { Name = "Title", Text = "DMS Zwei-Faktor-Authentifizierung" },
                new XRLabel { Name = "Server", Text = "Server: [server]" },
                new XRLabel { Name = "User", Text = "Benutzer: [UserName]" },
                new XRLabel { Name = "Hint", Text = "Scannen Sie den Link mit Ihrer Authenticator-App oder geben Sie den Schlüssel ein:" },
                new XRLabel { Name = "Url", Text = "[Url]" },
                new XRLabel { Name = "Key", Text = "Schlüssel: [Key]" },
            });
            Bands.Add(detail);
        }
    }
}
