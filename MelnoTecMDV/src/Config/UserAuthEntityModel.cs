namespace TorroNix.Config
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Net.Mail;
	using System.Text.RegularExpressions;
	using System.Windows;

	using DevExpress.Mvvm.DataAnnotations;

	using MelnoTec;
	using MelnoTec.Common;
	using MelnoTec.DMS.ClientPlugin.API.Credentials;
	using MelnoTec.DMS.Connection;
	using MelnoTec.DMS.Connection.Types;
	using MelnoTec.SME.GUI.Progress;

	using TorroNix.Models;
	using TorroNix.SystemItems;
	using TorroNix.Views;

	/// <summary>
	/// Wrapper for <see cref="ContentConnection"/> user entity.
	/// </summary>
	internal class UserAuthEntityModel : AuthEntityModelBase
	{
		/// <summary>
		/// The entity attribute of the two-factor state (users and groups): "True" switched on, "False" switched off
		/// (users), absent inherited.
		/// </summary>
		internal const string EntityAttrSecondFactorEnabled = EntityAttributeNames.GroupUserTwoFactorDisabled;

		private string m_name;
		private bool m_nameSet;
		private string m_displayName;
		private bool m_displayNameSet;
		private string m_mailAddress;
		private string m_homeDir;
		private bool m_homeDirLoaded;
		/// <summary>
		/// Filled by LoadDependencies with the names of ancestor groups that enable two-factor
		/// auth; only TwoFactorStatus reads it, so it stays empty until dependencies load.
		/// </summary>
		private string[] m_parent2FAGroups = Array.Empty<string>();

		/// <summary>
		/// Expiration value of the server meaning "not set".
		/// </summary>
		private readonly DateTime ExpiresDbNullValue = DateTimeOffset.FromUnixTimeSeconds(0L).DateTime;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">Parent object of this entity.</param>
		/// <param name="passwordPolicies">List of password policies.</param>
		internal UserAuthEntityModel(UserManagementModel parent, IEnumerable<string> passwordPolicies = null)
			: base(parent)
		{
			// A null policy list becomes an empty collection so bindings and Contains checks never
			// meet null.
			PasswordPolicies = new ObservableCollection<string>(passwordPolicies ?? Enumerable.Empty<string>());
			PasswordPolicyName = Constants.UserManagementStandardPolicyName;
			PasswordChangeForced = true;
			Enabled = true;
			// A new user has no wrapped entity yet, so this mainly initialises m_homeDir and
			// m_homeDirLoaded, which gate CanSelectHomeDirectory.
			LoadHomeDirInfo();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">Parent object of this entity.</param>
		/// <param name="user">User entity to wrap.</param>
		/// <param name="passwordPolicies">List of password policies.</param>
		internal UserAuthEntityModel(UserManagementModel parent, UserManagementUser user, IEnumerable<string> passwordPolicies = null)
			: base(parent, user)
		{
			UserEntity = user;
			PasswordPolicies = new ObservableCollection<string>(passwordPolicies ?? Enumerable.Empty<string>());
		}

		/// <summary>Gets or sets the name of the group.</summary>
		public string Name
		{
			get => m_name;
			set
			{
				// An empty name clears the flag, so suggestions from forename and surname take
				// over again for a new entity.
				m_nameSet = !string.IsNullOrEmpty(value);
				SetNameInt(value);
				// Runs after storing the name so that GetDisplayNameSuggestion can fall back to
				// the name just typed.
				SuggestNames();
			}
		}

		/// <summary>
		/// Set internal name of user/group and report property change.
		/// </summary>
		private void SetNameInt(string value)
		{
			bool RaiseChanged = !string.Equals(m_name, value);
			m_name = value;
			// The base class keeps its own copy of the name; both must stay in step or validation
			// and sibling checks diverge.
			base.Name = value;

			if (RaiseChanged)
			{
				RaisePropertyChanged(nameof(Name));
			}
		}

		/// <summary>Gets or sets the displayed name of the user/group.</summary>
		public string DisplayName
		{
			get => m_displayName;
			set
			{
				// Any assignment, even to empty, marks the display name as user-chosen and stops
				// further suggestions.
				m_displayNameSet = true;
				SetDisplayNameInt(value);
			}
		}

		/// <summary>
		/// Set internal displayname of user/group and report property change.
		/// </summary>
		private void SetDisplayNameInt(string value)
		{
			bool RaiseChanged = !string.Equals(m_displayName, value);
			m_displayName = value;

			if (RaiseChanged)
			{
				RaisePropertyChanged(nameof(DisplayName));
			}
		}

		/// <summary>
		/// Callback for changed properties.
		/// </summary>
		private void SuggestNames()
		{
			// Suggestions apply only to unsaved users and only while the user has not typed the
			// value, so editing an existing account never renames it.
			if (IsNewEntity && !m_nameSet)
			{
				SetNameInt(GetNameSuggestion());
			}

			if (IsNewEntity && !m_displayNameSet)
			{
				SetDisplayNameInt(GetDisplayNameSuggestion());
			}
		}

		/// <summary>
		/// Get a suggestion for a user name.
		/// </summary>
		private string GetNameSuggestion()
		{
			string NameSuggestion = string.Empty;

			// Rule: first initial + surname
			if (!string.IsNullOrEmpty(Forename) && !string.IsNullOrEmpty(Surname))
			{
				// Example: Forename "Anna", Surname "Berg" gives "ABerg", lowercased to "aberg".
				NameSuggestion = $"{Forename.First()}{Surname}";
			}
			else if (!string.IsNullOrEmpty(Surname))
			{
				NameSuggestion = Surname;
			}
			else if (!string.IsNullOrEmpty(Forename))
			{
				NameSuggestion = Forename;
			}

			return NameSuggestion.ToLowerInvariant();
		}

		/// <summary>
		/// Get a suggestion for a display name.
		/// </summary>
		private string GetDisplayNameSuggestion()
		{
			// Rule: Forename Surname | Surname | Forename | Name
			if (!string.IsNullOrEmpty(Forename) && !string.IsNullOrEmpty(Surname))
			{
				return $"{Forename} {Surname}";
			}

			if (!string.IsNullOrEmpty(Surname))
			{
				return Surname;
			}

			if (!string.IsNullOrEmpty(Forename))
			{
				return Forename;
			}

			// The name is used only when typed by the user, not when it was itself a suggestion,
			// so the two suggestions do not feed each other.
			if (m_nameSet && !string.IsNullOrEmpty(Name))
			{
				return Name;
			}

			return string.Empty;
		}

		/// <summary>
		/// Forename of the user.
		/// </summary>
		public string Forename
		{
			get => GetValue<string>();
			set => SetValue(value, SuggestNames);
		}

		/// <summary>
		/// Surname of the user.
		/// </summary>
		public string Surname
		{
			get => GetValue<string>();
			set => SetValue(value, SuggestNames);
		}

		/// <summary>
		/// Name of the password policy of the user.
		/// </summary>
		public string PasswordPolicyName
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if user must change its password at next login.
		/// </summary>
		public bool PasswordChangeForced
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Denies the user to log on and change its password.
		/// </summary>
		public bool PasswordChangeDenied
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if the user is enabled. Disabled users cannot logon.
		/// </summary>
		public bool Enabled
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if the user has been locked due to failing too much login attempts.
		/// </summary>
		public bool Locked
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Expiration date of the user. Can be null or an invalid DateTime if not set.
		/// </summary>
		public DateTime? Expires
		{
			get => GetValue<DateTime?>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if the user has an expiration set. Use this property to set or change an expiration.
		/// </summary>
		public bool ExpiresSet
		{
			get => GetValue<bool>();
			set => SetValue(value, UpdateExpiration);
		}

		/// <summary>
		/// Mail address of the user.
		/// </summary>
		public string MailAddress
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// Home directory of the user.
		/// </summary>
		public FolderInfo HomeDirectory
		{
			get => GetValue<FolderInfo>();
			set => SetValue(value);
		}

		/// <summary>
		/// New password of the user. Value is only set after the password has been set on server.
		/// </summary>
		public string NewPassword
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if user has a home directory but it is not accessible anymore.
		/// </summary>
		public bool MissingHomeDirectory
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Available password policy names.
		/// </summary>
		public ObservableCollection<string> PasswordPolicies
		{
			get => GetValue<ObservableCollection<string>>();
			set => SetValue(value);
		}

		/// <summary>
		/// True if second factor auth is disabled for this user/group.
		/// </summary>
		public bool SecondFactorAuthDisabled
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Set if two factor auth has been setup (token generated).
		/// </summary>
		public bool SecondFactorSet
		{
			get
			{
				// The attribute is a string on the server; a missing key or missing entity counts
				// as not set up.
				if (UserEntity?.EntityAttributes?.TryGetValue(EntityAttributeNames.TwoFactorAuthTwoFactorSet, out string stateString) == true)
				{
					return stateString.ToBool();
				}

				return false;
			}
		}

		/// <summary>
		/// An extended, readable representation of the two factor status.
		/// </summary>
		public string TwoFactorStatus
		{
			get
			{
				// Secret generated
				var status = SecondFactorSet
					? tr.C_("AccountSettings.Tooltip.Setup", "Status: Two factor authentication has been setup (secret generated).")
					: tr.C_("AccountSettings.Tooltip.Setup", "Status: Two factor authentication has <b>not</b> been setup (no secret generated).");
				// An XML character reference for a line feed, so the tooltip breaks the line when
				// rendered from markup.
				status += $"&#10;";

				// Enabled
				if (SecondFactorAuthDisabled)
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account has two factor authentication <b>explicitly</b> <b>disabled</b>.");
				}
				else if (SecondFactorAuthEnabled)
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account has two factor authentication <b>explicitly</b> <b>enabled</b>.");
				}
				else if (Connection.Configuration?.Permissions
					?.Contains("ContentConnection:2FA:AllUser") == true)
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account is <b>forced</b> to use two factor authentication - indirectly. (Permission <i>all users</i> enabled.)");
				}
				else if (Connection.Configuration?.Permissions
					?.Contains("ContentConnection:2FA:AllClient") == true)
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account is <b>forced</b> to use two factor authentication - indirectly. (Permission <i>all clients</i> enabled.)");
				}
				else if (m_parent2FAGroups?.Length > 0)
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account is <b>forced</b> to use two factor authentication - indirectly.<br/> Effected by: {0}", string.Join(", ", m_parent2FAGroups));
				}
				else
				{
					status += tr.C_("AccountSettings.Tooltip.Setup", "This account <b>could be</b> <b>forced</b> to use two factor authentication - not configured.");
				}

				return status;
			}
		}

		/// <summary>
		/// Load dependent data.
		/// </summary>
		internal override void LoadDependencies()
		{
			base.LoadDependencies();

			// Find which parents enforced 2FA
			var parent2FA = new HashSet<string>();
			// Tracks visited group ids so a cycle in the group hierarchy cannot recurse forever.
			var traversedGroups = new HashSet<string>();

			void Inner2FADiscovery(string group)
			{
				if (!traversedGroups.Add(group))
				{
					// Already checked this group. Prevent endless loops.
					return;
				}

				// Only groups already loaded in the parent's list are examined; an unknown id ends
				// that branch silently.
				var parent = Parent.AuthEntityList.OfType<GroupAuthEntityModel>().FirstOrDefault(a => a.Id == group);
				if (parent != null)
				{
					if (parent.SecondFactorAuthEnabled)
					{
						parent2FA.Add(parent.Name);
					}

					// Check parents
					foreach (var subParent in GetParentGroups(parent.Entity))
					{
						Inner2FADiscovery(subParent);
					}
				}
			};

			foreach (var parent in GetParentGroups(Entity))
			{
				Inner2FADiscovery(parent);
			}

			m_parent2FAGroups = parent2FA.ToArray();
		}

		/// <summary>
		/// Enforce an unset of the user's two factor authentication attribute.
		/// </summary>
		internal void ResetSecondFactor()
		{
			Connection.ContentConnection.ResetTwoFactor(UserEntity);
			// Copies back the flag because the server may change it as part of the reset.
			PasswordChangeForced = UserEntity.PasswordChangeForced;

			// Unset the two factor settings
			UserEntity.EntityAttributes[EntityAttributeNames.TwoFactorAuthTwoFactorSet] = null;

			// Refresh front-end
			RaisePropertiesChanged();
		}

		/// <summary>
		/// Gets true if a mail address is required to save the user.
		/// </summary>
		public bool MailAddressRequired => !IsExternAuth && IsCloudConnection;

		/// <summary>
		/// Gets true if the this model is the user of the current session.
		/// </summary>
		public bool IsCurrentUser => string.Equals(Connection.ServerUserId, Id);

		/// <summary>
		/// Gets the minimum expiration date for the user.
		/// </summary>
		public DateTime ExpiresMinDate => DateTime.Today.AddDays(1);

		public override CredentialObjectType CredObjectType => CredentialObjectType.User;

		/// <summary>
		/// Gets true if the entity has a valid name.
		/// </summary>
		protected override bool HasValidName => !string.IsNullOrEmpty(m_name);

		/// <summary>
		/// Unlock a locked user.
		/// </summary>
		[Command]
		public void UnlockUser()
		{
			Connection.UnlockUser(Id);
			// Updates both the view state and the wrapped entity so HasChangesInt does not report
			// the unlock as an unsaved edit.
			Locked = UserEntity.Locked = false;
		}

		/// <summary>
		/// Gets true if the user is locked.
		/// </summary>
		public bool CanUnlockUser() => Locked;

		/// <summary>
		/// Lets the administrator pick a folder as home directory; choosing the server node clears
		/// it, meaning the structure root.
		/// </summary>
		[Command]
		public void SelectHomeDirectory()
		{
			var parentWindow = Parent.ParentWindow;
			if (parentWindow == null)
			{
				return;
			}

			var fileDialog = new FileDialog(tr._("Select directory"));
			using var GotoFolderDialog = new OpenFileDialogModel(
				fileDialog.Window,
				Connection,
				selectFolder: true,
				hideFileVersions: false)
			{
				MultiSelection = false,
			};
			GotoFolderDialog.GotoItem = GetPath(HomeDirectory);
			if (FileDialog.Show(parentWindow, fileDialog, GotoFolderDialog) != true)
			{
				return;
			}

			var newFolder = GotoFolderDialog.SelItems.FirstOrDefault();
			if (newFolder == null)
			{
				return;
			}

			if (newFolder is FolderItem item)
			{
				// A fresh pick replaces an unreachable stored folder, so the missing flag is
				// cleared.
				HomeDirectory = item.DataInfo;
				MissingHomeDirectory = false;
			}
			else if (newFolder is ServerItem)
			{
				HomeDirectory = null;
				MissingHomeDirectory = false;
			}
			else
			{
				Logging.WriteDebug("Invalid parent selectied for homedirectory");
			}
		}

		/// <summary>
		/// Gets true if the home directory can be selected.
		/// </summary>
		public bool CanSelectHomeDirectory() => m_homeDirLoaded && !IsCurrentUser;

		/// <summary>
		/// Send invitation to user. A mail containing login informations will infer.
		/// </summary>
		[Command]
		public void InviteUser()
		{
			var parentWindow = Parent.ParentWindow;
			if (parentWindow == null)
			{
				return;
			}

			// The invitation uses the stored entity, so pending edits must be saved or discarded
			// first; Cancel aborts.
			if (CanSaveChanges())
			{
				var res = Message.QuestionCancel(parentWindow, MessageBoxImage.Warning, tr._("This operation requires to save your changes first.<br><br>Save changes?"));

				if (res == MessageBoxResult.Yes)
				{
					SaveChanges();
				}
				else if (res == MessageBoxResult.No)
				{
					Reload();
				}
				else
				{
					// Cancel
					return;
				}
			}

			// No home directory set
			if (HomeDirectory == null && !MissingHomeDirectory)
			{
				var result = Message.Question(parentWindow, tr._("The account '{0}' has no home directory and no {0} will be generated.<br>Do you want to proceed?", Name));
				if (result != MessageBoxResult.Yes)
				{
					return;
				}
			}

			try
			{
				ProgressWrapper.RunJob(parentWindow, tr._("Sending invitation"), (pw) =>
				{
					BgJobs.InviteUser(pw, Connection, UserEntity);
				});
			}
			catch (Exception e)
			{
				// Unwraps the container exception so the server error underneath gets logged.
				if (e is ContainerException)
				{
					e = e.InnerException;
				}

				_ = e.Message;
				if (e is DMSException && (e as DMSException).Type == RequestResultType.UserManagementNoMailAddressSet)
				{
					_ = (e as DMSException).SubMessage;
				}

				Message.ErrorBox(parentWindow, tr._("Failed to send invitation."));
				Logging.WriteException(e);
			}
		}

		/// <summary>
		/// Gets true if an invitation can be send.
		/// </summary>
		public bool CanInviteUser()
		{
			// Read-only - no invite allowed
			// Non-cloud-connection - no invite allowed
			// New entity, a invitation can only be send to a user already persisted.
			return !IsReadOnly && IsCloudConnection && !IsNewEntity;
		}

		/// <summary>
		/// (Re-) Readout expiration states.
		/// </summary>
		[Command]
		public void UpdateExpirationState()
		{
			// A null entity yields false, since a lifted comparison with null is false.
			ExpiresSet = UserEntity?.Expires > ExpiresDbNullValue;
		}

		/// <summary>
		/// Update expiration date depending on change of 'set'.
		/// </summary>
		private void UpdateExpiration()
		{
			if (ExpiresSet)
			{
				// Turning expiry back on restores the stored date if any, else the earliest
				// allowed date, tomorrow.
				if (UserEntity?.Expires > ExpiresDbNullValue)
				{
					Expires = UserEntity.Expires;
				}
				else
				{
					Expires = ExpiresMinDate;
				}
			}
			else
			{
				Expires = null;
			}
		}

		/// <summary>
		/// Change password of the user.
		/// </summary>
		internal void ChangePassword()
		{
			// Remembered so a failed server call restores the flag; the password fields are
			// cleared in every case so the clear text does not linger.
			var forced = UserEntity.PasswordChangeForced;
			// A password set by an administrator always forces a change at next login.
			UserEntity.PasswordChangeForced = true;
			UserEntity.Password = NewPassword ?? string.Empty;
			UserEntity.HasPassword = true;

			try
			{
				Connection.ModifyUser(UserEntity);
				PasswordChangeForced = UserEntity.PasswordChangeForced;
			}
			catch
			{
				UserEntity.PasswordChangeForced = forced;
				throw;
			}
			finally
			{
				NewPassword = string.Empty;
				UserEntity.Password = string.Empty;
				UserEntity.HasPassword = false;
			}
		}

		/// <summary>
		/// Update collection of password policies.
		/// </summary>
		internal void UpdatePasswordPolicies(IEnumerable<string> policies)
		{
			// Store selected policy
			var policy = PasswordPolicyName;
			// Cleared first so the binding does not point at an entry removed by Clear.
			PasswordPolicyName = null;

			// Update policies
			if (PasswordPolicies == null)
			{
				PasswordPolicies = new ObservableCollection<string>();
			}
			else
			{
				PasswordPolicies.Clear();
			}

			foreach (var p in policies)
			{
				// The built-in policy name is shown under the standard name, so the list never
				// holds both.
				if (string.Equals(p, Constants.UserManagementBuiltinPolicyName))
				{
					PasswordPolicies.Add(Constants.UserManagementStandardPolicyName);
				}
				else
				{
					PasswordPolicies.Add(p);
				}
			}

			// Keeps the previous choice if it still exists, else falls back to the standard
			// policy.
			if (!string.IsNullOrEmpty(policy) && PasswordPolicies.Contains(policy))
			{
				PasswordPolicyName = policy;
			}
			else
			{
				PasswordPolicyName = Constants.UserManagementStandardPolicyName;
			}

			if (UserEntity != null)
			{
				UserEntity.PasswordPolicyName = PasswordPolicyName;
			}
		}

		#region Private

		/// <summary>
		/// Wrapped user entity of the server.
		/// </summary>
		private UserManagementUser UserEntity { get; set; }

		/// <summary>
		/// Wrapped entity of the server.
		/// </summary>
		internal override UserManagementEntity Entity => UserEntity;

		/// <summary>
		/// True if the home directory is the root of the dms structure.
		/// </summary>
		private bool HomeDirectoryIsRoot => !MissingHomeDirectory && (HomeDirectory == null || string.Equals(HomeDirectory.Id, Constants.StructureRootId));

		/// <summary>
		/// Create a <see cref="GotoPath"/> for the specified folder info.
		/// </summary>
		/// <param name="fi">Folder info.</param>
		private GotoPath GetPath(FolderInfo fi) => new GotoPath
		{
			Server = Connection,
			StructurePath = fi?.GuidPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries),
		};

		/// <summary>
		/// Check wether underlying entity has changes.
		/// </summary>
		protected override bool HasChangesInt()
		{
			// Not persisted => changes
			if (IsNewEntity)
			{
				return true;
			}

			// Changed displayname
			if (!string.Equals(DisplayName, UserEntity.DisplayName))
			{
				return true;
			}

			// Changed forename
			if (!string.Equals(Forename, UserEntity.Forename))
			{
				return true;
			}

			// Changed surname
			if (!string.Equals(Surname, UserEntity.Surname))
			{
				return true;
			}

			// Changed password policy
			if (!string.Equals(PasswordPolicyName, UserEntity.PasswordPolicyName))
			{
				return true;
			}

			// Changed password change enforcement
			if (PasswordChangeForced != UserEntity.PasswordChangeForced)
			{
				return true;
			}

			// Changed denied password change
			if (PasswordChangeDenied != UserEntity.PasswordChangeDenied)
			{
				return true;
			}

			// Changed enabled/disabled user
			if (Enabled != UserEntity.Enabled)
			{
				return true;
			}

			// Changed user locking
			if (Locked != UserEntity.Locked)
			{
				return true;
			}

			// Changed user expiration
			if (Expires != null && Expires.Value != UserEntity.Expires)
			{
				return true;
			}
			else if (Expires == null && UserEntity.Expires > ExpiresDbNullValue)
			{
				return true;
			}

			// Changed EMail address
			if (!string.Equals(MailAddress, m_mailAddress, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// Changed home dir
			if (!MissingHomeDirectory && (HomeDirectory == null) ^ string.IsNullOrWhiteSpace(m_homeDir))
			{
				return true;
			}

			if (HomeDirectory != null && !string.Equals(HomeDirectory.Id, m_homeDir))
			{
				return true;
			}

			// Check for second factor auth
			var wasSet = GetAttribute(EntityAttributeNames.GroupUserTwoFactorDisabled);
			// Only an explicit "false" attribute means disabled; an empty attribute and "true"
			// both mean not disabled.
			if (SecondFactorAuthDisabled != (!string.IsNullOrEmpty(wasSet) && !wasSet.ToBool()))
			{
				return true;
			}

			return base.HasChangesInt();
		}

		/// <summary>
		/// Check wether the entity can be saved.
		/// </summary>
		protected override bool CanSaveChangesInt()
		{
			// Changing a user which isn't external user requires a mail address
			if (IsCloudConnection && !IsExternAuth && string.IsNullOrWhiteSpace(MailAddress))
			{
				return false;
			}

			return base.CanSaveChangesInt();
		}

		/// <summary>
		/// Check wether the entity can be deleted.
		/// </summary>
		protected override bool CanDeleteInt()
		{
			// Curent user cannot be deleted
			if (IsCurrentUser)
			{
				return false;
			}

			return base.CanDeleteInt();
		}

		/// <summary>
		/// Check wether the entity data is valid.
		/// </summary>
		/// <param name="errors">Error messages.</param>
		internal override bool CheckData(out IEnumerable<string> errors)
		{
			var result = true;
			var errorList = new List<string>();

			// Unwanted characters in name?
			if (!Regex.IsMatch(Name, Constants.UserManagementEmailRegex, RegexOptions.IgnoreCase))
			{
				result = false;
				errorList.Add(tr._("The name contains unwanted characters!"));
			}

			// Name not unique?
			if (Siblings?.OfType<UserAuthEntityModel>().Any(s => string.Equals(Name, s.Name)) == true)
			{
				result = false;
				errorList.Add(tr._("The name '{0}' is already used!", Name));
			}

			// Empty mail address?
			if (string.IsNullOrEmpty(MailAddress))
			{
				// Mail is mandatory on cloud services
				if (MailAddressRequired)
				{
					errorList.Add(tr._("The user requires an EMail address!"));
					result = false;
				}
			}

			// Invalid mail address?
			else
			{
				try
				{
					// Only a FormatException is caught; an address that parses counts as valid.
					var _ = new MailAddress(MailAddress);
				}
				catch (FormatException)
				{
					errorList.Add(tr._("The EMail address is invalid!"));
					result = false;
				}
			}

			errors = errorList;
			return result;
		}

		/// <summary>
		/// Load data from underlying entity.
		/// </summary>
		internal override void LoadData()
		{
			if (UserEntity == null)
			{
				return;
			}

			// Refresh properties from underlying entity
			SetNameInt(UserEntity.Name);
			SetDisplayNameInt(UserEntity.DisplayName);
			// Assigned through the public setters after the names, so suggestions are not
			// triggered for this stored entity.
			Forename = UserEntity.Forename;
			Surname = UserEntity.Surname;
			PasswordPolicyName = UserEntity.PasswordPolicyName;
			PasswordChangeForced = UserEntity.PasswordChangeForced;
			PasswordChangeDenied = UserEntity.PasswordChangeDenied;
			Enabled = UserEntity.Enabled;
			Locked = UserEntity.Locked;
			if (UserEntity.Expires > ExpiresDbNullValue)
			{
				Expires = UserEntity.Expires;
			}
			else
			{
				Expires = null;
			}
			UpdateExpirationState();
			// m_mailAddress keeps the loaded value as the baseline for change detection.
			MailAddress = m_mailAddress = GetAttribute(EntityAttributeNames.GroupUserMailAddress);
			HomeDirectory = LoadHomeDirInfo();
			// Missing only when an id is stored, the lookup ran without error and no folder came
			// back; a failed lookup is not called missing.
			MissingHomeDirectory = !string.IsNullOrEmpty(m_homeDir) && m_homeDirLoaded && HomeDirectory == null;
			SecondFactorAuthDisabled = !string.IsNullOrEmpty(GetAttribute(EntityAttributeNames.GroupUserTwoFactorDisabled))
				&& !GetAttribute(EntityAttributeNames.GroupUserTwoFactorDisabled).ToBool();
			base.LoadData();
		}

		/// <summary>
		/// Load home directory information.
		/// </summary>
		private FolderInfo LoadHomeDirInfo()
		{
			FolderInfo folder = null;
			var homeDirLoaded = true;
			var homeDir = GetAttribute(EntityAttributeNames.GroupUserHomeDir);

			if (!string.IsNullOrEmpty(homeDir))
			{
				try
				{
					folder = Connection.GetFolder(homeDir);
				}
				catch (Exception e)
				{
					Logging.WriteError("Failed to read user's home directory", e);
					// A failed read disables choosing a new home directory so the stored value is
					// not overwritten blindly.
					homeDirLoaded = false;
				}
			}

			m_homeDir = homeDir;
			m_homeDirLoaded = homeDirLoaded;
			return folder;
		}

		/// <summary>
		/// Persist entity if it changed. The internal state like ids and revisions will be updated.
		/// </summary>
		protected override void SaveChangesInt()
		{
			var tUser = new UserManagementUser();

			if (Entity != null)
			{
				tUser.Id = Entity.Id;
			}

			// Create updated user entity for the server
			tUser.Name = Name.TrimEnd();
			tUser.Description = Description;
			if (Entity?.CustomIds?.Any() == true)
			{
				// Server ids carrying a source name are kept; ids without one are replaced by the
				// edited list.
				tUser.CustomIds = Entity.CustomIds
					.Where(a => !string.IsNullOrEmpty(a.SourceName))
					.Concat(CustomIds.Select(a => a.ToServerType()))
					.ToArray();
			}
			else
			{
				tUser.CustomIds = CustomIds.Select(a => a.ToServerType()).ToArray();
			}

			tUser.ParentGroups = ParentGroups?.Where(a => a != null).Select(a => a.Id)
				.Concat(UserEntity?.ParentGroups?.Where(id => GetSibling(id) == null) ?? Enumerable.Empty<string>()).ToArray() ?? Array.Empty<string>();
			tUser.DisplayName = DisplayName;
			tUser.Forename = Forename;
			tUser.Surname = Surname;
			tUser.PasswordPolicyName = PasswordPolicyName;
			tUser.PasswordChangeForced = PasswordChangeForced;
			tUser.PasswordChangeDenied = PasswordChangeDenied;
			tUser.Enabled = Enabled;
			tUser.Locked = Locked;
			if (Expires != null)
			{
				tUser.Expires = Expires.Value;
			}
			else
			{
				tUser.Expires = ExpiresDbNullValue;
			}

			tUser.EntityAttributes = new Dictionary<string, string>();
			// Starts from a copy of all existing attributes so those this model does not edit
			// survive the save.
			if (Entity?.EntityAttributes?.Any() == true)
			{
				foreach (var attribute in Entity.EntityAttributes)
				{
					// Copy all attributes - or at least those we don't care about
					tUser.EntityAttributes.Add(attribute.Key, attribute.Value);
				}
			}
			SaveMailAddress(tUser);

			// Get three states
			string tmpState = null;
			// Three states: "False" means explicitly disabled, "True" explicitly enabled, null
			// means inherit.
			if (SecondFactorAuthDisabled)
			{
				tmpState = false.ToString();
			}
			else if (SecondFactorAuthEnabled)
			{
				tmpState = true.ToString();
			}

			tUser.EntityAttributes[EntityAttributeNames.GroupUserTwoFactorDisabled] = tmpState;

			// An unreachable folder is left untouched so saving does not erase it.
			if (!MissingHomeDirectory || HomeDirectoryIsRoot)
			{
				SaveHomeDirectory(tUser);
			}

			// Create or update
			if (IsNewEntity)
			{
				tUser.Password = NewPassword ?? string.Empty;
				// The server assigns the id of a new user; the password is sent only on creation
				// and then cleared.
				tUser.Id = Connection.CreateUser(tUser);
				NewPassword = string.Empty;
			}
			else
			{
				Connection.ModifyUser(tUser);
			}

			// Propergate changes
			PropagateChanges(tUser);

			// Set new entity
			UserEntity = tUser;
		}

		/// <summary>
		/// Save mail address.
		/// </summary>
		private void SaveMailAddress(UserManagementUser usr)
		{
			SetAttribute(usr, EntityAttributeNames.GroupUserMailAddress, MailAddress);
			m_mailAddress = MailAddress;
		}

		/// <summary>
		/// Save home directory.
		/// </summary>
		private void SaveHomeDirectory(UserManagementUser usr)
		{
			// The root is stored as no attribute, so null and the root id mean the same.
			SetAttribute(usr, EntityAttributeNames.GroupUserHomeDir, HomeDirectoryIsRoot ? null : HomeDirectory?.Id);
			m_homeDir = HomeDirectory?.Id ?? string.Empty;
			m_homeDirLoaded = true;
		}

		/// <summary>
		/// Propergate deletion of model to parent entities.
		/// Empty when entity is new or has no parent groups.
		/// </summary>
		internal override void PropagateDeletion()
		{
			if (IsNewEntity)
			{
				return;
			}

			foreach (var pgroup in Entity.ParentGroups ?? Array.Empty<string>())
			{
				// Propergate change to parent
				if (GetSibling(pgroup).Entity is UserManagementGroup owner)
				{
					if (owner.ChildUsers?.Contains(Entity.Id) == true)
					{
						var childs = owner.ChildUsers.ToList();
						childs.Remove(Entity.Id);
						owner.ChildUsers = childs.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Get the parent group ids of the specified entity, never null.
		/// </summary>
		/// <param name="entity">Entity to read the parent groups of.</param>
		internal static string[] GetParentGroups(UserManagementEntity entity)
		{
			if (entity?.ParentGroups?.Any() == true)
			{
				return entity.ParentGroups;
			}

			return Array.Empty<string>();
		}

		#endregion
	}
}
