// Stand-in for DevExpress (DevExpress.XtraScheduler): appointments in a storage and their export as an iCalendar
// file (RFC 5545: VCALENDAR with one VEVENT per appointment, VALARM for a reminder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DevExpress.XtraScheduler
{
    public class Reminder
    {
        public TimeSpan TimeBeforeStart { get; set; } = TimeSpan.FromMinutes(15);
    }

    public class Appointment
    {
        DateTime start;
        DateTime? end;

        internal Appointment(AppointmentType type) { Type = type; }

        public AppointmentType Type { get; }
        public DateTime Start { get => start; set => start = value; }
        // Without an end of its own, an appointment lasts half an hour.
        public DateTime End { get => end ?? start.AddMinutes(30); set => end = value; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool AllDay { get; set; }
        public bool HasReminder { get; set; }
        public Reminder Reminder { get; } = new Reminder();
    }

    public class AppointmentBaseCollection : List<Appointment>
    {
    }

    public class SchedulerStorage : IDisposable
    {
        public AppointmentBaseCollection Appointments { get; } = new AppointmentBaseCollection();

        public Appointment CreateAppointment(AppointmentType type) => new Appointment(type);

        public void ExportToICalendar(string fileName)
        {
            using (var stream = File.Create(fileName))
                ExportToICalendar(stream);
        }

        public void ExportToICalendar(Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Program//Scheduler//EN\r\n");
            foreach (var apt in Appointments)
            {
                sb.Append("BEGIN:VEVENT\r\n");
                sb.Append("UID:").Append(Guid.NewGuid().ToString("D")).Append("\r\n");
                sb.Append("DTSTAMP:").Append(DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                if (apt.AllDay)
                {
                    sb.Append("DTSTART;VALUE=DATE:").Append(apt.Start.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n");
                    var endDate = apt.End.Date > apt.Start.Date ? apt.End.Date : apt.Start.Date.AddDays(1);
                    sb.Append("DTEND;VALUE=DATE:").Append(endDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n");
                }
                else
                {
                    sb.Append("DTSTART:").Append(FormatDate(apt.Start)).Append("\r\n");
                    sb.Append("DTEND:").Append(FormatDate(apt.End)).Append("\r\n");
                }
                AppendText(sb, "SUMMARY", apt.Subject);
                AppendText(sb, "LOCATION", apt.Location);
                AppendText(sb, "DESCRIPTION", apt.Description);
                if (apt.HasReminder)
                {
                    var before = apt.Reminder.TimeBeforeStart;
                    sb.Append("BEGIN:VALARM\r\nACTION:DISPLAY\r\n");
                    AppendText(sb, "DESCRIPTION", apt.Subject ?? "Reminder");
                    sb.Append("TRIGGER:-PT").Append((long)before.TotalMinutes).Append("M\r\nEND:VALARM\r\n");
                }
                sb.Append("END:VEVENT\r\n");
            }
            sb.Append("END:VCALENDAR\r\n");
            var bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        static string FormatDate(DateTime value)
            => (value.Kind == DateTimeKind.Utc ? value : value.ToUniversalTime()).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);

        static void AppendText(StringBuilder sb, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            var escaped = value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
            var line = name + ":" + escaped;
            // Lines are folded at 75 characters.
            for (int i = 0; i < line.Length; i += 74)
                sb.Append(i == 0 ? string.Empty : " ").Append(line.Substring(i, Math.Min(74, line.Length - i))).Append("\r\n");
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike the library's storage, which is a component
        /// and releases its resources here.
        /// </summary>
        public void Dispose() { }
    }
}
