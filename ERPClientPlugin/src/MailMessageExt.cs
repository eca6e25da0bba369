/*
 * Writes a MailMessage into a given stream by reflection. A non-public object from SmtpClient's
 * assembly is built around the stream, a non-public method of the message is invoked with that
 * object and two true flags, and then a parameterless non-public method is invoked on the object.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public static class MailMessageExt
    {
        public static void Save(this MailMessage Message, Stream stream)
        {
            // If a name from w.bcm matches no type, constructor or method, the lookup returns null
            // and the next call on that result throws a NullReferenceException.
            object obj = typeof(SmtpClient).Assembly.GetType(w.bcm(-643444931)).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[]
            {
                typeof(Stream)
            }, null).Invoke(new object[]
            {
                stream
            });
            typeof(MailMessage).GetMethod(w.bcm(-643444964), BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Message, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[]
            {
                obj,
                true,
                true
            }, null);
            obj.GetType().GetMethod(w.bcm(-643444991), BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[0], null);
        }
    }
}
