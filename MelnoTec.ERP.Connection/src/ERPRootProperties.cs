/*
 * Holds settings for the root level: extra configuration text, actions, per-table import settings,
 * user configuration and the menu. TableWithImportConfig pairs a table name with its file import
 * settings so ERPRootProperties can list them per table.
 */
namespace MelnoTec.ERP.Connection {
    using MelnoTec.Common.Base;

    /// <summary>
    /// Pairs one table name with the ERPFileImportConfig entries for it; nothing here keeps table
    /// names unique across the array.
    /// </summary>
    public class TableWithImportConfig : BindableClass {
        public string Table {
            get {
                return this.GetProperty<string>(nameof(Table));
            }

            set {
                this.SetProperty(value, nameof(Table));
            }
        }

        public ERPFileImportConfig[] ImportConfig {
            get {
                return this.GetProperty<ERPFileImportConfig[]>(nameof(ImportConfig));
            }

            set {
                this.SetProperty(value, nameof(ImportConfig));
            }
        }
    }

    public class ERPRootProperties : BindableClass {
        public string ExtendedConfiguration {
            get {
                return GetProperty<string>(nameof(ExtendedConfiguration));
            }

            set {
                SetProperty(value, nameof(ExtendedConfiguration));
            }
        }

        /// <summary>
        /// Uses the same ERPViewAction type as view actions do.
        /// </summary>
        public ERPViewAction[] RootActions {
            get {
                return GetProperty<ERPViewAction[]>(nameof(RootActions));
            }

            set {
                SetProperty(value, nameof(RootActions));
            }
        }

        public TableWithImportConfig[] ImportConfiguration {
            get {
                return GetProperty<TableWithImportConfig[]>(nameof(ImportConfiguration));
            }

            set {
                SetProperty(value, nameof(ImportConfiguration));
            }
        }

        /// <summary>
        /// Free text like ExtendedConfiguration; nothing here parses it.
        /// </summary>
        public string UserConfiguration {
            get {
                return this.GetProperty<string>(nameof(UserConfiguration));
            }

            set {
                this.SetProperty(value, nameof(UserConfiguration));
            }
        }

        /// <summary>
        /// Typed by the IERPMenu interface, so the array can hold any implementation of it.
        /// </summary>
        public IERPMenu[] Menu {
            get {
                return this.GetProperty<IERPMenu[]>(nameof(Menu));
            }

            set {
                this.SetProperty(value, nameof(Menu));
            }
        }
    }
}
