using DevExpress.XtraReports.UI;

namespace TorroNix.Reports
{
    /// <summary>
    /// The sheet of a user's second factor (English): server, user, the authenticator link and key
    /// from the record InitTwoFactorModel hands in (fields server, UserName, Url, Key); plain labels, one per line.
    /// </summary>
    internal class en_2fa : XtraReport
    {
        public en_2fa()
        {
            var detail = new DetailBand { Name = "Detail", HeightF = 200F };
            detail.Controls.AddRange(new XRControl[]
            {
                new XRLabel { Name = "Title", Text = "DMS two-factor authentication" },
                new XRLabel { Name = "Server", Text = "Server: [server]" },
                new XRLabel { Name = "User", Text = "User: [UserName]" },
                new XRLabel { Name = "Hint", Text = "Scan the link with your authenticator app or enter the key:" },
                new XRLabel { Name = "Url", Text = "[Url]" },
                new XRLabel { Name = "Key", Text = "Key: [Key]" },
            });
            Bands.Add(detail);
        }
    }
}
