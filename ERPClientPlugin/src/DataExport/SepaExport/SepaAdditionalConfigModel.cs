/*
 * Edits the extra settings of a SEPA export configuration and stores them as JSON. SetData parses
 * the saved JSON, converts legacy values, keeps the result as a snapshot and fills the bindable
 * properties from it. HasChanged compares those properties against the snapshot, and GetData
 * serializes them back. ScriptFunctions lists the one-parameter functions in Script, so one can be
 * chosen as GetRemittanceInformationFunction.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.CodeParser;
using DevExpress.CodeParser.JavaScript;
using DevExpress.Mvvm;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport {
    /// <summary>
    /// JSON shape of the stored settings. After SetData, SplitByGroup always holds a masked,
    /// non-empty value. InitiatingParty is only read for migration.
    /// </summary>
    internal class SepaAdditionalConfig{
        public string InitiatingParty;
        public string Script;
        public string GetRemittanceInformationFunction;
        public string SplitByGroup;
    }

    internal class SepaAdditionalConfigModel : AdditionalConfigModelBase {
        /// <summary>
        /// Snapshot taken by SetData. It stays null until SetData runs, so HasChanged reports true
        /// before that.
        /// </summary>
        private SepaAdditionalConfig m_initConfig;

        public SepaAdditionalConfigModel() {
            ResetScriptCommand = new DelegateCommand(this.ResetScript, this.CanResetScript);
        }
        public DelegateCommand ResetScriptCommand { get; private set; }

        public override bool HasChanged {
            get {
                // SplitByGroup is unmasked on both sides so the stored masked form and the edited
                // plain form compare equal. InitiatingParty is not compared.
                return m_initConfig == null || UnmaskExpression(SplitByGroup) != UnmaskExpression(m_initConfig.SplitByGroup) || this.Script != m_initConfig.Script ||
                    this.GetRemittanceInformationFunction != m_initConfig.GetRemittanceInformationFunction;
            }
        }

        public override string GetData() {
            // InitiatingParty is always written empty, so after saving, the next SetData skips the
            // initiating-party migration.
            return JsonConvert.SerializeObject(new SepaAdditionalConfig
            {
                InitiatingParty = string.Empty,
                GetRemittanceInformationFunction = this.GetRemittanceInformationFunction,
                SplitByGroup = MaskExpression(SplitByGroup),
                Script = this.Script
            });
        }

        public override void SetData(MelnoTec.ERP.Connection.MgmtExportConfiguration config, MgmtEditExportConfigModel parent) {
            var data = config.AdditioanlConfigJson;
            this.Parent = parent;
            SepaAdditionalConfig addConfig = null;
            // Empty or unparsable JSON falls back to a blank config; parse errors are only logged.
            if (!string.IsNullOrEmpty(data)) {
                try {
                    addConfig = JsonConvert.DeserializeObject<SepaAdditionalConfig>(data);
                }
                catch (System.Exception ex) {
                    Logging.WriteException(ex);
                }
            }
            if (addConfig == null) {
                addConfig = new SepaAdditionalConfig();
            }
            // A legacy InitiatingParty value is copied only into a field that has neither an
            // expression nor a column. If the value is not masked, init stays empty and the field
            // gets an empty expression.
            if (!string.IsNullOrEmpty(addConfig.InitiatingParty)) {
                var init = string.Empty;
                if (IsMaskedExpression(addConfig.InitiatingParty)) {
                    init = UnmaskExpression(addConfig.InitiatingParty);
                }
                var field = config.Fields.FirstOrDefault(f => f.Name == SepaExportTypeBase.INITING_PARTY_FIELD);
                if (field != null && string.IsNullOrEmpty(field.Expression) && string.IsNullOrEmpty(field.TableColumnName)) {
                    field.Expression = init;
                }
              
            }
            // An unmasked value is read as legacy boolean text. For example, "True" goes through
            // ToBool and becomes MigrateExpression(true).
            if (!string.IsNullOrEmpty(addConfig.SplitByGroup) && !IsMaskedExpression(addConfig.SplitByGroup)) {
                addConfig.SplitByGroup = MigrateExpression(addConfig.SplitByGroup.ToBool());
            }

            // A missing value defaults to masked "False".
            if (string.IsNullOrEmpty(addConfig.SplitByGroup)) {
                addConfig.SplitByGroup = MaskExpression("False");
            }
            // The snapshot holds the migrated values, so an untouched migrated config differs from
            // its stored JSON only in the ways HasChanged ignores.
            this.m_initConfig = addConfig;
            this.GetRemittanceInformationFunction = this.m_initConfig.GetRemittanceInformationFunction;
            this.Script = this.m_initConfig.Script;
            SplitByGroup = UnmaskExpression(m_initConfig.SplitByGroup);
        }

        /// <summary>
        /// The direct-debit model overrides this to false.
        /// </summary>
        public virtual bool GroupedByDebtor => true;


        public string GetRemittanceInformationFunction {
            get {
                return GetValue<string>(nameof(GetRemittanceInformationFunction));
            }
            set {
                SetValue(value, nameof(GetRemittanceInformationFunction));
            }
        }

        public string SplitByGroup {
            get {
                return GetValue<string>(nameof(SplitByGroup));
            }
            set {
                SetValue(value, nameof(SplitByGroup));
            }
        }

        /// <summary>
        /// Clears only the selected function name; Script is left unchanged.
        /// </summary>
        private void ResetScript() {
            this.GetRemittanceInformationFunction = null;
        }

        private bool CanResetScript() {
            return !string.IsNullOrEmpty(this.GetRemittanceInformationFunction);
        }

        /// <summary>
        /// Script is reparsed on every read. Only top-level siblings are visited, and methods with
        /// exactly one parameter are kept. For example, "function a(x){} function b(x,y){}" yields
        /// ["a"]. A blank script, or any exception during parsing, yields an empty array.
        /// </summary>
        public IEnumerable<string> ScriptFunctions {
            get {
                if (!string.IsNullOrWhiteSpace(this.Script)) {
                    try {
                        var list = new List<string>();
                        JavaScriptParser parser = new JavaScriptParser();
                        SourceStringReader reader = new SourceStringReader(this.Script);
                        LanguageElement le = parser.Parse(reader).FirstChild;
                        while (le != null) {
                            if (le is Method me) {
                                if (me.ParameterCount == 1) {
                                    list.Add(me.Name);
                                }
                            }
                            le = le.NextSibling;
                        }
                        return list;
                    }
                    catch {}
                }
                return new string[0];
            }
        }
    }
}
