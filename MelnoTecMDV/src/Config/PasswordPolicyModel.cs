/*
 * Wraps one password policy for editing: the bindable properties hold the edited copy, while
 * Policy keeps the last state loaded from or sent to the server. LoadData copies Policy into the
 * properties, or sets defaults for a new entry, and HasChanges compares them field by field.
 * SaveChanges validates the name, clamps the values into range, sends a create or modify request
 * through the parent list's connection and then adopts the sent object as the new stored state.
 * Lifetimes are edited in days but stored in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Config
{
    internal class PasswordPolicyModel : DevExpress.Mvvm.ViewModelBase
    {
	  /// <summary>
	  /// Owning list; supplies the connection, the dialog owner window and the sibling policies for
	  /// the duplicate-name check.
	  /// </summary>
	  PasswordPolicyListModel m_parent;

	  #region defines

	  const int DescriptionMaxLength = 1024;
	  const uint PwdLengthLowerLimit = 1u;
	  /// <summary>
	  /// Password lengths are clamped to 1..255 on save.
	  /// </summary>
	  const uint PwdLengthUpperLimit = byte.MaxValue;
	  const uint CharTypesLowerLimit = 1u;
	  /// <summary>
	  /// MinCharTypes is clamped to 1..4 on save.
	  /// </summary>
	  const uint CharTypesUpperLimit = 4u;
	  /// <summary>
	  /// 86400 seconds per day, used for both lifetime conversions.
	  /// </summary>
	  const uint DaySecondConversion = 24 * 60 * 60;

	  #endregion

	  public PasswordPolicyModel(PasswordPolicyListModel parent, UserManagementPasswordPolicy? policy = null)
        {
	      m_parent = parent;
	      Policy = policy;
	      LoadData();
	  }

	  public UserManagementPasswordPolicy? Policy { get; private set; }

	  /// <summary>
	  /// A null Policy means the entry has never been stored on the server.
	  /// </summary>
	  public bool IsNewPolicy => Policy == null;

	  /// <summary>
	  /// The default policy is recognised by its stored name, not by the name shown in the editor.
	  /// </summary>
	  internal bool IsDefaultPolicy => !IsNewPolicy && string.Equals(Policy.Name, "DEFAULT");

	  /// <summary>
	  /// All other entries of the parent list, compared by reference.
	  /// </summary>
	  IEnumerable<PasswordPolicyModel>? Siblings => m_parent.Policies.Where(p => p != this);

	  #region Properties

	  [System.ComponentModel.Category("common")]
    public string Name
	  {
	      get => GetValue<string>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("common")]
    public string Description
	  {
	      get => GetValue<string>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("passwordrequirements")]
    public uint MaxLength
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("passwordrequirements")]
    public uint MinLength
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("periodofvalidity")]
    public uint MaxLifetimeInDays
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("periodofvalidity")]
    public uint MinLifetimeInDays
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("passwordrequirements")]
    public uint CompareLastPasswords
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("passwordrequirements")]
    public uint CompareUserDataLenth
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("invalidlogins")]
    public uint LockoutDuration
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("invalidlogins")]
    public uint LockoutObservationWindow
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("invalidlogins")]
    public uint MaxFailedAttemps
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  [System.ComponentModel.Category("passwordrequirements")]
    public uint MinCharTypes
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

    public uint CompareDictionaryLength
	  {
	      get => GetValue<uint>();
	      set => SetValue(value);
	  }

	  #endregion

	  public void SaveChanges()
	  {
	      // A rejected name has already been reported to the user; the method then returns without
	      // contacting the server or changing state.
	      if (!CheckNameAndShowErrorBeforeSave())
	          return;
	      // An existing policy is always sent under its stored name, whatever name is typed.
	      // Values are clamped: with MaxLength 20 and MinLength 300, MinLength becomes min(20,
	      // 255) = 20, and MinLength 0 becomes 1. A non-zero MaxLifetime caps MinLifetime, so 90
	      // and 100 days both send 90 * 86400 = 7,776,000 seconds. Descriptions over 1024
	      // characters are cut, and a null description becomes empty.
	      var policy = new UserManagementPasswordPolicy
	      {
	          Name = IsNewPolicy ? Name : Policy.Name,
	          Description = Description?.Length > DescriptionMaxLength ?
	            Description.Substring(0, DescriptionMaxLength) : (Description ?? string.Empty),
	          MaxLength = GetBoundedValue(MaxLength, PwdLengthLowerLimit, PwdLengthUpperLimit),
	          MinLength = Math.Min(MaxLength, GetBoundedValue(MinLength, PwdLengthLowerLimit, PwdLengthUpperLimit)),
	          MaxLifetime = DaysToSeconds(MaxLifetimeInDays),
	          MinLifetime = DaysToSeconds(MaxLifetimeInDays > 0 ? Math.Min(MaxLifetimeInDays, MinLifetimeInDays) : MinLifetimeInDays),
	          CompareLastPasswords = CompareLastPasswords,
	          CompareUserDataLenth = CompareUserDataLenth,
	          LockoutDuration = LockoutDuration,
	          LockoutObservationWindow = LockoutObservationWindow,
	          MaxFailedAttemps = MaxFailedAttemps,
	          MinCharTypes = GetBoundedValue(MinCharTypes, CharTypesLowerLimit, CharTypesUpperLimit),
	          CompareDictionaryLength = CompareDictionaryLength
	      };

	      if (IsNewPolicy)
	          m_parent.Connection.CreatePasswordPolicy(policy);
	      else
	          m_parent.Connection.ModifyPasswordPolicy(policy);
	      // Reached only after the server call returns; the sent object becomes the stored state
	      // and LoadData re-reads it, so clamped values appear in the editor and HasChanges
	      // becomes false.
	      Policy = policy;
	      LoadData();
	      RaisePropertyChanged(() => HasChanges);
	  }

	  public bool CanSaveChanges() => HasChanges && IsValid;

	  private bool CheckNameAndShowErrorBeforeSave()
	  {
	      // The default policy keeps its fixed stored name, so the name shown for it is not
	      // checked.
	      if (IsDefaultPolicy)
	          return true;
	      // Accepts letters, digits and ß in segments joined by a single '_', '-' or '.': "a.b-c"
	      // passes, while "a..b" and "_a" fail.
	      var regex = new Regex(@"^[a-zA-Zß0-9]+((_|\-|\.)[a-zA-Zß0-9]+)*$", RegexOptions.IgnoreCase);
	      if (!regex.IsMatch(Name))
	      {
	          Message.Warning(m_parent.Window, tr._("Der Name der Passworteigenschaft ist ungültig."));
	          return false;
	      }
	      // DEFAULT and SDA are reserved: the first is the stored name of the default policy, the
	      // second is how that policy is displayed.
	      if (!IsDefaultPolicy && string.Equals(Name, "DEFAULT") || string.Equals(Name, "SDA"))
	      {
	          Message.Warning(m_parent.Window, tr._("Die Passworteigenschaft mit dem Namen \"{0}\" ist bereits vorhanden.", Name));
	          return false;
	      }
	      // Compares case-sensitively against the names currently typed in the other entries.
	      if (Siblings?.Any(s => string.Equals(s.Name, Name)) ?? false)
	      {
	          Message.Warning(m_parent.Window, tr._("Eine Passworteigenschaft mit dem Namen \"{0}\" existiert bereits.", Name));
	          return false;
	      }
	      return true;
	  }

	  public bool IsValid => !string.IsNullOrEmpty(Name);

	  public bool HasChanges
	  {
	      get
	      {
	          if (IsNewPolicy)
	              return true;
	          // Skipped for the default policy, which is displayed as SDA but stored as DEFAULT
	          // and would otherwise always count as changed.
	          if (!IsDefaultPolicy && !string.Equals(Name, Policy.Name))
	              return true;
	          if (!string.Equals(Description, Policy.Description))
	              return true;
	          if (MaxLength != Policy.MaxLength)
	              return true;
	          if (MinLength != Policy.MinLength)
	              return true;
	          if (CompareLastPasswords != Policy.CompareLastPasswords)
	              return true;
	          if (CompareUserDataLenth != Policy.CompareUserDataLenth)
	              return true;
	          if (LockoutDuration != Policy.LockoutDuration)
	              return true;
	          if (LockoutObservationWindow != Policy.LockoutObservationWindow)
	              return true;
	          if (MaxFailedAttemps != Policy.MaxFailedAttemps)
	              return true;
	          if (MinCharTypes != Policy.MinCharTypes)
	              return true;
	          if (CompareDictionaryLength != Policy.CompareDictionaryLength)
	              return true;
	          // Lifetimes are compared in whole days, so a stored lifetime of 129600 seconds reads
	          // as 1 day and matches an edited value of 1.
	          if (MaxLifetimeInDays != SecondsToDays(Policy.MaxLifetime))
	              return true;
	          if (MinLifetimeInDays != SecondsToDays(Policy.MinLifetime))
	              return true;
	          return false;
	      }
	  }

	  internal void Reload()
	  {
	      LoadData();
	  }

	  private void LoadData()
	  {
	      if (Policy != null)
	      {
	          // The default policy is shown under the name SDA.
	          Name = IsDefaultPolicy ? "SDA" : Policy.Name;
	          Description = Policy.Description;
	          MaxLength = Policy.MaxLength;
	          MinLength = Policy.MinLength;
	          MaxLifetimeInDays = SecondsToDays(Policy.MaxLifetime);
	          MinLifetimeInDays = SecondsToDays(Policy.MinLifetime);
	          CompareLastPasswords = Policy.CompareLastPasswords;
	          CompareUserDataLenth = Policy.CompareUserDataLenth;
	          LockoutDuration = Policy.LockoutDuration;
	          LockoutObservationWindow = Policy.LockoutObservationWindow;
	          MaxFailedAttemps = Policy.MaxFailedAttemps;
	          MinCharTypes = Policy.MinCharTypes;
	          CompareDictionaryLength = Policy.CompareDictionaryLength;
	      }
	      else
	      {
	          // A new entry starts with MinCharTypes 1 and lengths 5..20; the other numeric
	          // settings keep their default of 0.
	          Name = string.Empty;
	          Description = string.Empty;
	          MinCharTypes = 1;
	          MinLength = 5;
	          MaxLength = 20;
	      }
	  }

	  /// <summary>
	  /// Integer division drops partial days.
	  /// </summary>
	  private uint SecondsToDays(uint secs) => secs / DaySecondConversion;

	  /// <summary>
	  /// Values above 49710 days exceed the uint range and wrap around unless overflow checking is
	  /// on.
	  /// </summary>
	  private uint DaysToSeconds(uint days) => days * DaySecondConversion;

	  /// <summary>
	  /// Clamps into [min, max]: with limits 1..4, an input of 0 gives 1 and an input of 7 gives 4.
	  /// </summary>
	  private uint GetBoundedValue(uint value, uint min, uint max) => Math.Min(max, Math.Max(min, value));
    }
}
