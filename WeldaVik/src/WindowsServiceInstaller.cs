/*
 * Registers and unregisters this executable as a Windows service. The RunInstaller attribute lets
 * ManagedInstallerClass find the constructor, which adds a LocalSystem process installer and an
 * automatic-start service installer. Service name, display name and delayed start come from
 * ServiceNameAttribute. InstallService and UninstallService run the installer on this assembly's
 * own location.
 */
using MelnoTec.Common;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;

/// <summary>
/// Installer für den Windows-Systemdienst
/// </summary>
[RunInstaller(true)]
public sealed class WindowsServiceInstaller : Installer
{
    /// <summary>
    /// Standardkonstruktor
    /// </summary>
    public WindowsServiceInstaller()
    {
        // The attribute supplies the name that IsServiceInstalled later searches for, so both
        // places stay consistent.
        var svcAttribute = MelnoTec.Common.ServiceNameAttribute.GetServiceNameAttribute();
        var serviceProcessInstaller = new ServiceProcessInstaller
        {
            Account = ServiceAccount.LocalSystem,
            Username = null,
            Password = null
        };
        var serviceInstaller = new System.ServiceProcess.ServiceInstaller
        {
            DisplayName = svcAttribute.ServiceDisplayName,
            StartType = ServiceStartMode.Automatic,
            ServiceName = svcAttribute.ServiceName,
            DelayedAutoStart = svcAttribute.DelayedAutoStart
        };

        // Install Codes hinzufügen
        Installers.Add(serviceProcessInstaller);
        Installers.Add(serviceInstaller);
    }

    /// <summary>
    /// Prüft, ob der Dienst auf der Maschine registriert wurde
    /// </summary>
    /// <returns>True, wenn registriert</returns>
    public static bool IsServiceInstalled()
    {
        // Identifier für den Dienst holen
        string serviceName = MelnoTec.Common.ServiceNameAttribute.GetServiceNameAttribute().ServiceName;

        // Den Dienst suchen
        return ServiceController.GetServices().Any(p => p.ServiceName == serviceName);
    }

    /// <summary>
    /// Installationsaufruf
    /// </summary>
    public static void InstallService()
    {
        // Without administrator rights, a message is printed and the method returns normally.
        // Callers get no exception or return value telling them nothing was installed.
        if (!IsCurrentUserAdmin())
        {
            Console.WriteLine("Administrator-Rechte erforderlich!");
            return;
        }

        if (IsServiceInstalled())
        {
            // An existing registration is removed first, so installing again replaces it instead
            // of failing on a duplicate name.
            UninstallService();
        }

        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
    }

    /// <summary>
    /// Deinstallationsaufruf
    /// </summary>
    public static void UninstallService()
    {
        if (!IsCurrentUserAdmin())
        {
            Console.WriteLine("Administrator-Rechte erforderlich!");
            return;
        }

        // The /u argument switches InstallHelper to uninstall mode for the same assembly.
        ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
    }

    /// <summary>
    /// Prüft, ob der aktuelle Benutzer Administrator-Rechte hat
    /// </summary>
    /// <returns></returns>
    private static bool IsCurrentUserAdmin()
    {
        // This checks the role of the current Windows identity. Under UAC, an unelevated process
        // may not hold the Administrator role.
        return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
