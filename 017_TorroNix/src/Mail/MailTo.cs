namespace TorroNix.Mail
{
	internal class MailTo
	{
	}
}
