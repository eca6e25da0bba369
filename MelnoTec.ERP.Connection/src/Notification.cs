/*
 * Carries a notification as bindable data: a NotificationType, string key/value pairs in Values,
 * and a timestamp that can stay null.
 */
using MelnoTec.Common.Dynamic;
using System;
using System.Collections.Generic;

namespace MelnoTec.ERP.Connection
{
    public class Notification : BindableClass
    {
        public NotificationType Type { get {return GetProperty<NotificationType>();} set {SetProperty(value);}}
        public Dictionary<string, string> Values { get {return GetProperty<Dictionary<string, string>>();} set {SetProperty(value);}}
        public DateTime? Timestamp { get {return GetProperty<DateTime?>();} set {SetProperty(value);}}
    }
}
