/*
 * Turns a parsed XML import description into ERP entities. DoImport first fixes the culture used
 * for all number and date parsing, then handles each entry in turn: it creates a new entity, wraps
 * it in an edit model that uses this object as its container, and applies the entry's actions
 * through ImportEntity. Only after every entry has been processed does it save the collected
 * entities, with new and modified ones sent in separate batches. Child entries of extended
 * reference fields are different: they are saved as soon as their own actions finish, while the
 * parent entry is still being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
using System.Globalization;
using System.Threading.Tasks;

using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util.XmlImporter;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.App.Connect;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Passed as the entity container to every top-level edit model that DoImport creates, so the
	/// edit models call back into the container members below. Most of those members return fixed
	/// or empty answers because an import has nothing to navigate.
	/// </summary>
	internal class XmlImport : MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.IEntityContainer
	{
		#region Fields

		/// <summary>
		/// Starts as the invariant culture and is replaced on every DoImport call.
		/// ImportActionValue and ImportActionReference read it, so it carries state from DoImport
		/// into the action handlers.
		/// </summary>
		private IFormatProvider cultureInfo;
		/// <summary>
		/// Its WWStatus.WaitSubMessage shows per-item progress. The same object is also handed to
		/// the child-entry saves in ImportActionExtReference.
		/// </summary>
		private WaitWindowProgressModel progState;
		private readonly MelnoTec.ERP.Connection.ERPView erpView;
		private readonly ConnectionAddon plugin;
		private Dispatcher dispatcher;

		#endregion

		#region Constructor

		public XmlImport(ConnectionAddon addon, Dispatcher dispatcher, MelnoTec.ERP.Connection.ERPView view, WaitWindowProgressModel progress)
		{
			this.plugin = addon;
			this.SetDispatcher(dispatcher);
			this.erpView = view;
			this.progState = progress;
			this.cultureInfo = CultureInfo.InvariantCulture;
		}

		#endregion

		#region Properties

		public MelnoTec.ERP.Connection.ERPTranslationInfo TranslationInfo
		{
			get { return this.View.Info.TranslationInfo; }
		}

		public MelnoTec.DMS.ClientPlugin.API.IParentWindow ParentWindow
		{
			get
			{
				return null;
			}
		}

		public MelnoTec.ERP.Connection.ERPView View { get { return this.erpView; } }

		public ConnectionAddon Addon { get { return this.plugin; } }

		public Dispatcher Dispatcher { get { return this.dispatcher; } }

		private void SetDispatcher(Dispatcher dispatcher)
		{
			this.dispatcher = dispatcher;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Any culture error is thrown before any entity is created. For example, with Culture
		/// "de-DE" a decimal value "1,5" later parses as 1.5, while with no Culture the invariant
		/// culture reads "1.5" instead. Entries are imported one after another, and any exception
		/// in an entry aborts the whole call before the top-level save runs.
		/// </summary>
		public MelnoTec.ERP.Connection.ERPEntity[] DoImport(MelnoTec.ERP.Util.XmlImporter.XmlImportRoot root, string baseDir)
		{
			if (!string.IsNullOrWhiteSpace(root.Culture))
			{
				try
				{
					this.cultureInfo = CultureInfo.GetCultureInfo(root.Culture);
					// Every failure to resolve the culture, thrown or null, ends up as the same
					// message, with the original exception kept as the inner exception.
					if (cultureInfo == null) throw new Exception(tr._("Unable to resolve culture {0}", root.Culture));
				}
				catch (Exception exc)
				{
					throw new Exception(tr._("Unable to resolve culture {0}", root.Culture), exc);
				}
			}
			else
			{
				// default to invariant culture, since xml file format is not culture dependent
				cultureInfo = CultureInfo.InvariantCulture;
			}
			// now for the actual import
			List<MelnoTec.ERP.Connection.ERPEntity> savedEntities = new List<MelnoTec.ERP.Connection.ERPEntity>();
			MelnoTec.ERP.Connection.ERPViewAction entityProfileAction;
			// One lock dictionary is shared by every edit model in the loop. Child models of
			// extended reference fields reuse it through model.EntityLockDict. It is disposed
			// before the save phase, which acquires its own lock.
			using (ERPLockDictionary entityLockDictionary = new ERPLockDictionary(Addon))
			{
				for (int i = 0; i < root.Entities.Length; i++)
				{
					// Progress is shown 1-based; with 3 entries the first message reads "Importing
					// item 1 of 3".
					progState.WWStatus.WaitSubMessage = tr._("Importing item {0} of {1}", i + 1, root.Entities.Length);

					MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel model = null;
					try
					{

						// .Value throws if the view has no default create reference, so an import
						// into a view without create rights fails on the first entry.
						MelnoTec.ERP.Connection.ERPEntity entity = Addon.ERPConnection.GetNewEntity(ViewActionHelper.GetDefaultCreateEntityRef(View.Actions, Addon).Value);
						model = new MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel(Addon, Dispatcher, entityLockDictionary, true, new ERPEntity[] { entity }, this, null, null, false, true, false, null);
						ImportEntity(model, root.Entities[i], baseDir);
						// ApplyChanges returns the entities to persist. Their State later decides
						// which save batch they join; entities that are neither New nor Modified
						// are neither saved nor returned.
						var entityGot = model.FieldList.ApplyChanges(true);
						savedEntities.AddRange(entityGot);

					}
					finally
					{
						// Dispose errors are only logged, so they neither replace an exception
						// thrown by the import nor stop the loop.
						try { if (model != null)model.Dispose(); }
						catch (Exception exc) { Logging.WriteException(exc); }
					}
				}
			}

			progState.WWStatus.WaitSubMessage = tr._("Saving items ...");
			List<MelnoTec.ERP.Connection.ERPEntity> ret = new List<MelnoTec.ERP.Connection.ERPEntity>();
			// New entities are saved with the view's default create reference. The Wait blocks the
			// caller, and a failed save surfaces as an AggregateException.
			if (savedEntities.Any(a => a.State == EntityState.New))
			{
				var task = Addon.ERPConnection.SaveEntities(ViewActionHelper.GetDefaultCreateEntityRef(View.Actions, Addon).Value, savedEntities.Where(a => a.State == EntityState.New).ToArray());
				task.Wait();
				ret.AddRange(task.Result);
			}
			if (savedEntities.Any(a => a.State == EntityState.Modified))
			{
				entityProfileAction = ViewActionHelper.GetDefaultEditAction(View.Actions, Addon);
				// By the time this check runs, any new entities have already been saved.
				if (entityProfileAction == null) throw new Exception(tr._("Unable to resolve action reference for saving modified entities. Check import and permission settings!"));

				// The lock is acquired on the entity ids and held until the awaited save has
				// finished. It is released only when the using block ends after the await.
				var task = Task.Run(async () =>
				{
                    var ids = savedEntities.Where(a => a.State == EntityState.Modified).Select(a => a.Id).ToArray();

					// check lock
                    using (var elock = Addon.AcquireEntityLock(entityProfileAction.DialogRef, entityProfileAction.SourceId, Guid.NewGuid().ToString(), false, ids))
                    {
						// save
                        return await Addon.ERPConnection.SaveEntities(entityProfileAction.DialogRef, savedEntities.Where(a => a.State == EntityState.Modified).ToArray());
                    }
				});
				task.Wait();
				ret.AddRange(task.Result);
			}
			// Results list saved new entities first, then saved modified ones.
			return ret.ToArray();
		}


		/// <summary>
		/// No validation is done here, so every field list is accepted.
		/// </summary>
		public bool HasValidValues(EntityPropertyList fields)
		{
			return true;
		}

		/// <summary>
		/// Actions run in document order, which matters because an assign without overwrite reads
		/// values set by earlier actions. An action of none of the four handled types is skipped
		/// silently.
		/// </summary>
		public void ImportEntity(EntityEditModel model, XmlImportEntity entity, string baseDir = null)
		{
			foreach (XmlImportAction action in entity.Actions)
			{
				if (action is XmlImportValue)
					ImportActionValue(model, action as XmlImportValue, baseDir);
				if (action is XmlImportAssign)
					ImportActionAssign(model, action as XmlImportAssign);
				if (action is XmlImportReference)
					ImportActionReference(model, action as XmlImportReference);
				if (action is XmlImportExtReference)
					ImportActionExtReference(model, action as XmlImportExtReference, baseDir);
			}
		}

		public void ImportActionValue(EntityEditModel model, XmlImportValue action, string baseDir)
		{
			// Fields are matched by FieldName, and the first match wins. An unknown name aborts
			// the entry.
			var prop = model.FieldList.FirstOrDefault(a => a.FieldName == action.FieldName);
			if (prop == null)
			{
				throw new Exception(tr._("Unable to find entity property \"{0}\". Check schema definition!", action.FieldName));
			}
			if (prop is MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityReferencePropertyModel)
			{
				//hack fuer entity references ... wird nur einmal aufgerufen und muss deshalb nicht gecached werden
				var valuefkt = prop as MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityReferencePropertyModel;
				// The reference is resolved through the ValueField column named in the field's
				// extended configuration, not through the entity id. For example, with ValueField
				// "Number" of Integer storage and value "42", the view is queried for Number == 42
				// and the first match's __Id is taken. Unlike ImportActionReference, no match here
				// silently clears ValueId.
				var refKeyField = valuefkt.Field.ExtendedConfiguration.ToJObject()?.SelectToken("ValueField")?.ToString();
				if (!string.IsNullOrEmpty(refKeyField))
				{
					var refKeyCol = valuefkt.Field.ViewInfo.ViewColumns.FirstOrDefault(a => a.FieldName == refKeyField);
					if (refKeyCol == null)
						throw new Exception(tr._("Unable to find field \"{0}\" within reference action for entity field \"{1}\"", refKeyField, valuefkt.Field.DisplayName));

					object parsed;
					if (!ParseType(refKeyCol.StorageType, action.Value, out parsed, this.cultureInfo))
					{
						throw new Exception(tr._("Unable to convert value \"{0}\" to type {1}", action.Value, refKeyCol.FieldName));
					}

					var entity = Addon.ERPConnection.GetViewQuerable(valuefkt.Field.ViewInfo, valuefkt.ViewActions.ViewRef, null, true).Queryable.Where(refKeyField, parsed).FirstOrDefault();
					valuefkt.ValueId = entity?.__Id;
					return;
				}
				else
				{
					throw new Exception(tr._("Unable to resolve reference action for action \"{0}\"", action.FieldName));
				}
			}
			else if (prop is IPrimitiveProperty)
			{
				var pprop = prop as IPrimitiveProperty;
				Type primType = pprop.ValueType;

				object val = null;
				// A document value is treated as a file path only when it is non-empty and not
				// recognised as a DMS link. Links and empty values fall through to the ordinary
				// value assignment below.
				if (prop is EntityDocumentPropertymodel)
				{
					EntityDocumentPropertymodel docProp = prop as EntityDocumentPropertymodel;
					string value = action.Value;
					if (string.IsNullOrEmpty(DMSHelper.GetLinkLink(docProp.Parent.Addon.Connection, value))
						&& !string.IsNullOrEmpty(value))
					{
						if (!Path.IsPathRooted(value))
						{
							// Relative paths are resolved against baseDir, the same base directory
							// that child entries receive.
							value = UtilityFunctions.PathFileCombine(baseDir, value);
						}
						if (!File.Exists(value))
						{
							throw new Exception(tr._("The file \"{0}\" does not exist.", value));
						}

						using (FileStream fs = File.OpenRead(value))
						{
							// The upload is stored under the bare file name, and the method
							// returns without setting the property value itself.
							docProp.UploadFileInternal(Path.GetFileName(value), fs, true);
						}
						return;
					}
				}

				if (action.Value != null)
				{
					if (primType == typeof(string))
					{
						val = action.Value;
					}
					else
					{
						// Nullable targets such as int? are unwrapped to int because
						// Convert.ChangeType cannot convert to Nullable<T>.
						if (primType.IsGenericType && primType.GetGenericTypeDefinition() == typeof(Nullable<>))
							primType = primType.GetGenericArguments()[0];

						// Booleans go through UtilityFunctions.ToBool instead of ChangeType.
						if (primType == typeof(Boolean))
							val = UtilityFunctions.ToBool(action.Value);
						else
						{
							try
							{
								// Conversion uses the import culture; under the invariant culture
								// "1.5" to decimal gives 1.5m.
								val = Convert.ChangeType(action.Value, primType, this.cultureInfo);
							}
							catch (Exception x)
							{
								throw new Exception(tr._("Value \"{0}\" of action within field {1} can not be converted to {2}!", action.Value, action.FieldName, primType.Name), x);
							}
						}
					}
				}
				else
				{
					// Unwrapping only happens in the non-null branch above, so an absent value
					// gives null for int? (the default of Nullable) but 0 for int.
					if (primType.IsValueType)
						val = Activator.CreateInstance(primType);
					else
						val = null;
				}
				pprop.SetPropertyValue(val);
				return;
			}
			// Reached for properties that are neither references nor primitive values.
			throw new Exception(tr._("Property {0} is no value type. Unable to assign value!", action.FieldName));
		}

		private void ImportActionAssign(EntityEditModel model, XmlImportAssign action)
		{
			var prop = model.FieldList.FirstOrDefault(a => a.FieldName == action.FieldName);
			if (prop == null)
			{
				throw new Exception(tr._("Unable to find entity property \"{0}\". Check schema definition!", action.FieldName));
			}
			if (!(prop is IPrimitiveProperty))
			{
				throw new Exception(tr._("Property {0} is no value type. Unable to assign value!", action.FieldName));
			}
			IPrimitiveProperty pprop = prop as IPrimitiveProperty;
			// Without Overwrite the expression is skipped when a value is already set. For a
			// non-string value, val as string is null, which differs from "", so any non-null
			// non-string counts as set. An empty string counts as unset and is overwritten.
			if (!action.Overwrite)
			{
				object val = pprop.GetPropertyValue();
				if (val != null && val as string != string.Empty)
					return;
			}
			dynamic parent = null;
			// A parent entity is passed to the expression only when the parent model edits exactly
			// one entity. This is the case for child models of extended references; top-level
			// models get null.
			if (model.ParentModel?.FieldList?.Values?.Count() == 1)
				parent = model.ParentModel.FieldList.Values[0].ResolveEntity();
			model.FieldList.AssignExpression(action.Expression, pprop, parent, false);
		}

		private void ImportActionReference(EntityEditModel model, XmlImportReference action)
		{
			var prop = model.FieldList.FirstOrDefault(a => a.FieldName == action.FieldName);
			if (prop == null)
			{
				throw new Exception(tr._("Unable to find entity property \"{0}\". Check schema definition!", action.FieldName));
			}
			if (!(prop is MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityReferencePropertyModel))
			{
				throw new Exception(tr._("Property {0} is no reference field. Unable to assign reference key!", action.FieldName));
			}
			MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityReferencePropertyModel refProp = prop as MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityReferencePropertyModel;
			try
			{
				string keyFieldName;
				if (string.IsNullOrEmpty(action.KeyField))
				{
					throw new Exception(tr._("Unable to assign reference. Reference name is empty. Please define a valid key field name"));
				}
				keyFieldName = action.KeyField;
				// When the flag is exactly "True" the lookup column gets a "!" prefix, so KeyField
				// "Name" is searched as "!Name". Error messages still show the unprefixed name.
				if (refProp.Field.Config.ContainsKey("PrefixLocalizedToolContent") && refProp.Field.Config["PrefixLocalizedToolContent"] == "True")
				{
					keyFieldName = "!" + keyFieldName;
				}

				var keyField = refProp.Field.ViewInfo.ViewColumns.FirstOrDefault(a => a.FieldName == keyFieldName);

				if (keyField == null)
				{
					throw new Exception(tr._("Unable to find value field \"{0}\" within reference field", action.KeyField));
				}


				// An empty value clears the reference instead of querying.
				if (string.IsNullOrEmpty(action.Value))
				{
					refProp.ValueId = null;
				}
				else
				{
					object parsed;
					if (!ParseType(keyField.StorageType, action.Value, out parsed, cultureInfo))
					{
						throw new Exception(tr._("Unable to convert value \"{0}\" for key field \"{1}\".", action.Value, action.KeyField));
					}
					ERPViewEntity entity;
					// Text keys are compared ignoring case; all other storage types use an exact
					// Where.
					if (keyField.StorageType == ERPStorageType.Text)
					{
						entity = model.Addon.ERPConnection.GetViewQuerable(refProp.Field.ViewInfo, refProp.ViewActions.ViewRef, null, true).Queryable.WhereStringComparisonIgnoreCase(keyFieldName, parsed as string).FirstOrDefault();
					}
					else
					{
						entity = model.Addon.ERPConnection.GetViewQuerable(refProp.Field.ViewInfo, refProp.ViewActions.ViewRef, null, true).Queryable.Where(keyFieldName, parsed).FirstOrDefault();
					}

					if (entity == null)
					{
						if (!action.AllowNullValue)
						{
							throw new Exception(tr._("Unable to find object with value \"{0}\" in field {1}!", action.Value, action.KeyField));
						}
						refProp.ValueId = null;
					}
					else
					{
						refProp.ValueId = entity.__Id;
					}
				}
			}
			catch (Exception x)
			{
				// Every failure, including the ones thrown above, is wrapped once more with the
				// field name, so inner messages appear twice in the chain.
				throw new Exception(tr._("Reference action within field {0} has failed: {1}", action.FieldName, x.Message), x);
			}
		}

		private void ImportActionExtReference(EntityEditModel model, XmlImportExtReference action, string baseDir)
		{
			EntityPropertyModelBase prop = model.FieldList.FirstOrDefault(a => a.FieldName == action.FieldName);
			if (prop == null)
			{
				throw new Exception(tr._("Unable to find entity property \"{0}\". Check schema definition!", action.FieldName));
			}
			if (!(prop is EntityExtReferencePropertyModel))
			{
				throw new Exception(tr._("Property {0} is no extended reference field. Unable to create entries within reference!", action.FieldName));
			}
			EntityExtReferencePropertyModel refProp = prop as EntityExtReferencePropertyModel;
			// Child entries are refused up front when the reference field does not allow adding
			// children.
			if (!refProp.CanAddChilds)
			{
				throw new Exception(tr._("Unable to create child entries for reference field {0}. Check permission settings!", action.FieldName));
			}
			foreach (XmlImportEntity childEntity in action.Entities)
			{
				MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel chmodel = null;
				try
				{
					// Each child entry gets its own new entity and a container bound to the
					// reference field. Its model has the current model as parent and shares the
					// current model's lock dictionary.
					var refEntity = Addon.ERPConnection.GetNewEntity(ViewActionHelper.GetDefaultCreateEntityRef(refProp.ViewActions, Addon).Value);
					var pch = new EntityReferencePropertyEntityContainer(refProp, ViewActionHelper.GetDefaultCreateAction(refProp.ViewActions, Addon), a => ViewActionHelper.GetDefaultEditAction(refProp.ViewActions, Addon), false);
					chmodel = new EntityEditModel(Addon, Dispatcher, model.EntityLockDict, true, new ERPEntity[] { refEntity }, pch, model, null, false, true, false, null);

					ImportEntity(chmodel, childEntity, baseDir);
					var entityGot = chmodel.FieldList.ApplyChanges(true);
					// The child is saved here, before DoImport saves the parent entity, so
					// children persist even if the parent later fails.
					pch.SaveEntities(ViewActionHelper.GetDefaultCreateEntityRef(refProp.ViewActions, Addon).Value, entityGot, progState);
				}
				catch (Exception x)
				{
					// Wrapper exceptions are unwrapped to the innermost relevant one. For example,
					// an AggregateException holding a TargetInvocationException around X reports
					// X's message.
					while ((x is ContainerException || x is System.Reflection.TargetInvocationException || x is AggregateException) && x.InnerException != null) { x = x.InnerException; }
					throw new Exception(tr._("Unable to prepare child entry for reference field {0}. Error: {1}", action.FieldName, x.Message), x);
				}
				finally
				{
					try { if (chmodel != null) chmodel.Dispose(); }
					catch (Exception exc) { Logging.WriteException(exc); }
				}

			}
		}

		/// <summary>
		/// Returns false for Undefined, Reference and unlisted storage types, and when parsing
		/// fails. Boolean always succeeds through ToBool. When no culture is given, the current
		/// culture is used, whereas DoImport's callers always pass the import culture.
		/// </summary>
		public static bool ParseType(ERPStorageType type, string value, out object ret, IFormatProvider culture = null)
		{
			if (culture == null) culture = CultureInfo.CurrentCulture;

			ret = null;
			switch (type)
			{
				case ERPStorageType.Undefined:
					return false;
				case ERPStorageType.Text:
					ret = value;
					return true;
				case ERPStorageType.Integer:
					int i;
					if (!int.TryParse(value, NumberStyles.Integer, culture, out i)) return false;
					ret = i;
					return true;
				case ERPStorageType.Date:
					DateTime t;
					if (!DateTime.TryParse(value, culture, DateTimeStyles.None, out t)) return false;
					ret = t;
					return true;
				case ERPStorageType.Decimal:
					decimal m;
					if (!decimal.TryParse(value, NumberStyles.Number, culture, out m)) return false;
					ret = m;
					return true;
				case ERPStorageType.Boolean:
					ret = UtilityFunctions.ToBool(value);
					return true;
				case ERPStorageType.Reference:
					return false;// references cannot parse values
			}
			return false;
		}

		#endregion

		#region IEntityContainer implementation

		public ERPScanProfile[] ScanProfiles
		{
			get { return null; }
		}

		public bool CanCreateEntities
		{
			// Creation is possible exactly when the view has a default create reference, the same
			// reference DoImport relies on.
			get { return ViewActionHelper.GetDefaultCreateEntityRef(View.Actions, Addon).HasValue; }
		}

		public bool CanEditEntities(ERPEntity[] entities)
		{
			return ViewActionHelper.GetDefaultEditEntityRef(View.Actions, Addon).HasValue;
		}

		/// <summary>
		/// Navigation members report no neighbours and no current entity, because imported entities
		/// are not browsed.
		/// </summary>
		public bool HasNextEntity
		{
			get { return false; }
		}

		public bool HasPrevEntity
		{
			get { return false; }
		}

		public bool IsChildContainer
		{
			get { return false; }
		}

		public string PathElement
		{
			get { return string.Empty; }
		}

		public int SourceId
		{
			get { return this.View.Actions.SourceId; }
		}

		public string SourceName
		{
			get { return this.View.Actions.SourceName; }
		}

		public ERPEntity CreateNewEntity()
		{
			return null;
		}

		/// <summary>
		/// A null entity means creation, so it maps to the create reference; any other entity maps
		/// to the edit reference.
		/// </summary>
		public int? GetActionRef(ERPEntity entity)
		{
			if (entity == null)
				return ViewActionHelper.GetDefaultCreateEntityRef(View.Actions, this.Addon);
			else
				return ViewActionHelper.GetDefaultEditEntityRef(View.Actions, this.Addon);
		}

		public bool IsCurrentEntity(ERPEntity entity)
		{
			return false;
		}

		public ERPEntity MoveToNextEntity()
		{
			return null;
		}

		public System.Threading.Tasks.Task<ERPEntity> MoveToEntity(int id)
		{
			return null;
		}

		public ERPEntity MoveToPrevEntity()
		{
			return null;
		}

		public int? GetNextEntityId()
		{
			return null;
		}

		public int? GetPrevEntityId()
		{
			return null;
		}

		public ERPEntity[] GetEntites(ERPViewAction action, params int[] entityIds)
		{
			return new ERPEntity[0];
		}
		public ERPEntity[] SaveEntities(int refId, ERPEntity[] entities, IProgressStatus progState)
		{
			// Saving an empty or null array throws ArgumentException instead of calling the
			// connection.
			if (entities == null || entities.Length <= 0)
				throw new ArgumentException(tr._("There are no entities to save."), "entities");

			// .Result blocks until the save completes.
			var ret = this.Addon.ERPConnection.SaveEntities(refId, progState, entities).Result;
			// Only saves done with the create reference are reloaded through the edit reference.
			// If there is no edit reference or nothing was saved, an empty array is returned.
			// Saves under any other reference return the connection's result as it is.
			if (refId == ViewActionHelper.GetDefaultCreateEntityRef(View.Actions, this.Addon))
			{
				// new entities created
				// reload them ...
				if(ViewActionHelper.GetDefaultEditEntityRef(View.Actions, this.Addon) is int edr && ret.Any())
						ret = this.Addon.ERPConnection.GetEntities(edr, ret.Select(a => a.Id).ToArray());
				else
					ret = new ERPEntity[0];
			}

			return ret;
		}

		public void SetCurrentEntity(ERPEntity entity) { }

		#endregion
	}



}
