/*
 * Turns a parsed MIME message into a flat set of named evaluation variables. These cover the
 * subject, the received and sent dates, the From/To/Cc/Bcc mailboxes, and the attachment file
 * names and whether attachments exist. Address and attachment lists are each written three times
 * with different key suffixes and separators. Every text value passes through
 * TextSanitizer.RemoveControlCharacters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common.Expression;
using MimeKit;
using MimeKit.Utils;

internal static class MailMessageVars
{
    internal static EvaluationVars BuildEvaluationVars(MimeMessage message)
    {
        EvaluationVars vars = new EvaluationVars();

        // Subject
        if (string.IsNullOrEmpty(message.Subject))
            vars.Add("Empfang.Subject", string.Empty);
        else
            vars.Add("Empfang.Subject", TextSanitizer.RemoveControlCharacters(message.Subject));

        // Date
        var date = message.Date.DateTime;
        // Date is a DateTimeOffset, so .DateTime takes the clock time as written in the header,
        // without converting the offset to local time.
        vars.Add("Empfang.Datum", date.ToString("yyyy-MM-dd"));
        vars.Add("Empfang.DatumLang", date);

        // Sent
        if (TryGetSentDate(message.Headers, out var sent))
        {
            // Versand.* is only defined when a Received header yields a date, while Gesendet.* is
            // always defined.
            vars.Add("Versand.Datum", sent.ToString("yyyy-MM-dd"));
            vars.Add("Versand.DatumLang", sent);
            vars.Add("Gesendet.Datum", sent.ToString("yyyy-MM-dd"));
            vars.Add("Gesendet.DatumLang", sent);
        }
        else
        {
            // Without a parsable Received header, the Gesendet.* values fall back to the message
            // Date.
            vars.Add("Gesendet.Datum", date.ToString("yyyy-MM-dd"));
            vars.Add("Gesendet.DatumLang", date);
        }

        // From
        SetAddresses(vars, "Absender", string.Empty, message.From, string.Empty);

        // To
        SetAddresses(vars, "Empfang", string.Empty, message.To, ",");
        // The same list is written as comma-joined values under the plain keys, space-joined under
        // the Adressen suffix and semicolon-joined under the Haupt suffix.
        SetAddresses(vars, "Empfang", "Adressen", message.To, " ");
        SetAddresses(vars, "Empfang", "Haupt", message.To, ";");

        // Cc
        SetAddresses(vars, "CC", string.Empty, message.Cc, ",");
        SetAddresses(vars, "CC", "Adressen", message.Cc, " ");
        SetAddresses(vars, "CC", "Haupt", message.Cc, ";");

        // BCC
        SetAddresses(vars, "BCC", string.Empty, message.Bcc, ",");
        SetAddresses(vars, "BCC", "Adressen", message.Bcc, " ");
        SetAddresses(vars, "BCC", "Haupt", message.Bcc, ";");

        // Attachments
        SetAttachments(vars, "Anlage", string.Empty, message.Attachments, ",");
        SetAttachments(vars, "Anlage", "Adressen", message.Attachments, " ");
        SetAttachments(vars, "Anlage", "Haupt", message.Attachments, ";");

        // This counts every entry in Attachments, not only the MimePart entries that
        // SetAttachments joins.
        var hasAttachments = message.Attachments != null && message.Attachments.Count() > 0;
        vars.Add("Anlagen.Vorhanden", hasAttachments ? "1" : "0");
        vars.Add("HasAttachments", hasAttachments);

        return vars;
    }

    private static bool TryGetSentDate(HeaderList headerList, out DateTime result)
    {
        result = DateTime.MinValue;
        // Only the first Received header is examined, and its value is split on ';'. The first
        // segment that DateUtils can parse wins.
        var dateHeader = headerList.FirstOrDefault(p => p.Id == HeaderId.Received);
        if (dateHeader != null)
        {
            try
            {
                // Any exception thrown while parsing is swallowed below, so the method then
                // reports false with result still at DateTime.MinValue.
                foreach (var value in dateHeader.Value.Split(';'))
                {
                    if (DateUtils.TryParse(value, out var receivedDate))
                    {
                        result = receivedDate.DateTime;
                        return true;
                    }
                }
            }
            catch { }
        }

        return false;
    }

    private static void SetAddresses(EvaluationVars vars, string group, string postfix, InternetAddressList list, string separator)
    {
        // All three keys are reset to empty first, so they exist even when the list is null or
        // holds no mailboxes.
        vars[$"{group}.Betreff" + postfix] = string.Empty;
        vars[$"{group}.Name" + postfix] = string.Empty;
        vars[$"{group}.Adresse" + postfix] = string.Empty;

        if (list == null) return;

        // OfType keeps only MailboxAddress entries, so group addresses are skipped.
        var mailboxAddresses = list.OfType<MailboxAddress>().ToArray();
        if (mailboxAddresses.Length == 0) return;

        // For a mailbox with display name N and address A, the Betreff key gets N, the Name key
        // gets A and the Adresse key gets "N <A>". With a blank name, all three get A.
        vars[$"{group}.Betreff" + postfix] = TextSanitizer.RemoveControlCharacters(string.Join(separator, mailboxAddresses.Select(p => !string.IsNullOrWhiteSpace(p.Name) ? p.Name : p.Address)));
        vars[$"{group}.Name" + postfix] = TextSanitizer.RemoveControlCharacters(string.Join(separator, mailboxAddresses.Select(p => p.Address)));
        vars[$"{group}.Adresse" + postfix] = TextSanitizer.RemoveControlCharacters(string.Join(separator, mailboxAddresses.Select(p => !string.IsNullOrWhiteSpace(p.Name) ? $"{p.Name} <{p.Address}>" : p.Address)));
    }

    private static void SetAttachments(EvaluationVars vars, string group, string postfix, IEnumerable<MimeEntity> list, string separator)
    {
        // The key has no dot between group and suffix, for example Anlage, AnlageAdressen and
        // AnlageHaupt, and it is reset to empty before the lists are checked.
        vars[group + postfix] = string.Empty;

        if (list == null) return;

        // Only entries flagged as attachments that are also MimePart are joined by FileName.
        var attachments = list.Where(p => p.IsAttachment).OfType<MimePart>().ToArray();
        if (attachments.Length == 0) return;

        vars[group + postfix] = TextSanitizer.RemoveControlCharacters(string.Join(separator, attachments.Select(p => p.FileName)));
    }
}
