/*
 * Event data that carries one arbitrary value, set once through the constructor and read-only to
 * handlers afterwards.
 */
using MelnoTec.SME.GUI;
using DevExpress.Xpf.Docking;
using System;
using System.Security.AccessControl;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class FocusByValueEventArgs : EventArgs
    {
        public FocusByValueEventArgs(object value)
        {
            this.Value = value;
        }

        public object Value { get; private set; }
    }
}
