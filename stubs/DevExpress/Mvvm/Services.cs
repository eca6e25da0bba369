// Stand-in for DevExpress (DevExpress.Mvvm): service contracts that view models ask for through GetService<T>,
// the message box enums and UICommand, with the extension methods callers use on them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public enum MessageButton { OK, OKCancel, YesNoCancel, YesNo }
    public enum MessageIcon { None, Error, Question, Warning, Information, Hand = Error, Stop = Error, Exclamation = Warning, Asterisk = Information }
    public enum MessageResult { None, OK, Cancel, Yes, No, Abort, Retry, Ignore }

    public interface IMessageBoxService
    {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }

    public static class MessageBoxServiceExtensions
    {
        public static void ShowMessage(this IMessageBoxService service, string messageBoxText)
            => ShowMessage(service, messageBoxText, string.Empty);
        public static void ShowMessage(this IMessageBoxService service, string messageBoxText, string caption)
            => ShowMessage(service, messageBoxText, caption, MessageButton.OK);
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button)
            => ShowMessage(service, messageBoxText, caption, button, MessageIcon.None);
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon)
            => ShowMessage(service, messageBoxText, caption, button, icon, MessageResult.None);
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
            => (service ?? throw new ArgumentNullException(nameof(service))).Show(messageBoxText, caption, button, icon, defaultResult);
    }

    public class UICommand : BindableBase
    {
        public UICommand() { }

        public UICommand(object id, object caption, ICommand command, bool isDefault, bool isCancel, object tag = null)
        {
            Id = id;
            Caption = caption;
            Command = command;
            IsDefault = isDefault;
            IsCancel = isCancel;
            Tag = tag;
        }

        public object Id { get => GetValue<object>(); set => SetValue(value); }
        public object Caption { get => GetValue<object>(); set => SetValue(value); }
        public ICommand Command { get => GetValue<ICommand>(); set => SetValue(value); }
        public bool IsDefault { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsCancel { get => GetValue<bool>(); set => SetValue(value); }
        public object Tag { get => GetValue<object>(); set => SetValue(value); }
    }

    public interface ICurrentWindowService
    {
        void Close();
        void SetWindowState(WindowState state);
        void Activate();
        void Hide();
        void Show();
    }

    public interface IFileInfo
    {
        string Name { get; }
        string DirectoryName { get; }
        long Length { get; }
        bool Exists { get; }
        Stream OpenRead();
        FileAttributes Attributes { get; }
    }

    public static class FileInfoExtensions
    {
        public static string GetFullName(this IFileInfo fileInfo)
            => fileInfo == null ? null : Path.Combine(fileInfo.DirectoryName ?? string.Empty, fileInfo.Name ?? string.Empty);
    }

    public interface IFileDialogServiceBase
    {
        bool CheckFileExists { get; set; }
        bool AddExtension { get; set; }
        bool AutoUpgradeEnabled { get; set; }
        bool CheckPathExists { get; set; }
        bool DereferenceLinks { get; set; }
        string InitialDirectory { get; set; }
        bool RestoreDirectory { get; set; }
        bool ShowHelp { get; set; }
        bool SupportMultiDottedExtensions { get; set; }
        string Title { get; set; }
        bool ValidateNames { get; set; }
        void Reset();
    }

    public interface IOpenDialogServiceBase : IFileDialogServiceBase
    {
        bool Multiselect { get; set; }
        bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName);
    }

    public interface IOpenFileDialogService : IOpenDialogServiceBase
    {
        string Filter { get; set; }
        int FilterIndex { get; set; }
        IFileInfo File { get; }
        IEnumerable<IFileInfo> Files { get; }
    }

    public static class OpenFileDialogServiceExtensions
    {
        public static bool ShowDialog(this IOpenDialogServiceBase service) => ShowDialog(service, null);
        public static bool ShowDialog(this IOpenDialogServiceBase service, string directoryName)
            => (service ?? throw new ArgumentNullException(nameof(service))).ShowDialog(null, directoryName);
    }

    public interface ISaveFileDialogService : IFileDialogServiceBase
    {
        bool CreatePrompt { get; set; }
        bool OverwritePrompt { get; set; }
        string DefaultExt { get; set; }
        string DefaultFileName { get; set; }
        string Filter { get; set; }
        int FilterIndex { get; set; }
        IFileInfo File { get; }
        bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName);
    }

    public static class SaveFileDialogServiceExtensions
    {
        public static bool ShowDialog(this ISaveFileDialogService service) => ShowDialog(service, null, null);
        public static bool ShowDialog(this ISaveFileDialogService service, string directoryName, string fileName)
            => (service ?? throw new ArgumentNullException(nameof(service))).ShowDialog(null, directoryName, fileName);
        public static string GetFullFileName(this ISaveFileDialogService service) => service.File.GetFullName();
    }

    public struct DateTimeRange : IEquatable<DateTimeRange>
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTimeRange(DateTime start, TimeSpan duration) : this(start, start + duration) { }

        public static DateTimeRange Empty => new DateTimeRange();

        public DateTime Start { get; }
        public DateTime End { get; }
        public bool IsValid => Start <= End;
        public TimeSpan Duration => End - Start;
        public bool IsEmpty => Start == End;

        public bool Contains(DateTime date) => date >= Start && date < End;

        /// <summary>The part both ranges cover; Empty when they do not meet (or only touch, unless the bounds count).</summary>
        public DateTimeRange Intersect(DateTimeRange range, bool includeBounds)
        {
            var start = Start > range.Start ? Start : range.Start;
            var end = End < range.End ? End : range.End;
            if (start > end || (start == end && !includeBounds))
                return Empty;
            return new DateTimeRange(start, end);
        }

        public bool Equals(DateTimeRange other) => Start == other.Start && End == other.End;
        public override bool Equals(object obj) => obj is DateTimeRange other && Equals(other);
        public override int GetHashCode() => Start.GetHashCode() ^ End.GetHashCode();
        public override string ToString() => Start + " - " + End;
    }
}
