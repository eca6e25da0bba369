/*
 * Builds the editor's models around small in-memory objects and checks the change flags and merge
 * results that decide what gets saved. Models that need the editor's windows or the server are
 * created with FormatterServices.GetUninitializedObject, which runs no constructor. Only the
 * non-public fields and properties that a test reaches are then set through reflection. Each test
 * builds its own objects, so the tests share no state.
 */
using System.Reflection;
using System.Runtime.Serialization;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// The application editor's models as they decide what is saved: MgmtAppTranslationsModel.HasChanges gates
    /// the save of the default language and the translation files, MgmtEditViewPartModel.HasChanges that of a
    /// view's settings, and MgmtEditExportConfigsModel builds a table's export setups. The editor's windows and
    /// the server are left out.
    /// </summary>
    public class AppEditorTests
    {
        [Fact]
        public void ANewDefaultLanguage_OfAnAppStoredWithoutOne_IsAChange()
        {
            // The app is stored with an empty default language and an empty translation array. A
            // null first constructor argument is enough for this model.
            var app = new MgmtApplication { TranslationConfiguration = new MgmtTranslationConfiguration { DefaultLanguage = "", Translations = new MgmtTranslation[0] } };
            var model = new MgmtAppTranslationsModel(null, app);
            // Right after construction nothing differs from the stored app. Without this check,
            // the assertion after the edit would prove nothing.
            Assert.False(model.HasChanges);
            // Going from "" to "en" must count as a change, or the save of the default language
            // would be skipped.
            model.DefaultLanguage = "en";
            Assert.True(model.HasChanges);
        }

        [Fact]
        public void AGlobalCounterRefreshedWithItsOwnData_IsKept()
        {
            // The same counter instance is handed back to UpdateCounter below, so every compared
            // value is identical.
            var counter = new MgmtCounter { Name = "Rechnungsnummer", DisplayName = "Rechnungen", Mask = "R-{0}", StartValue = 1, NextValue = 5 };
            var model = new MgmtAppCounterModel(null, counter);

            // A refresh with the very object the model was built from must neither rename the
            // model nor mark it as changed.
            model.UpdateCounter(counter);

            Assert.Equal("Rechnungsnummer", model.UniqueName);
            Assert.False(model.HasChanges);
        }

        [Fact]
        public void AnUneditedCounterWithoutMaskAndNextValue_IsUnmodified()
        {
            // Mask and NextValue are left unset. The model must still report no change and the
            // Unmodified state, so unset values do not count as edits.
            var model = new MgmtAppCounterModel(null, new MgmtCounter { Name = "Lfd", DisplayName = "Laufend", StartValue = 1 });
            Assert.False(model.HasChanges);
            Assert.Equal(MgmtChangeState.Unmodified, model.State);
        }

        [Fact]
        public void ANewCounterNamedInTheEditor_SortsByThatName()
        {
            // The first counter has no stored Name, only a DisplayName set after construction. The
            // second has both a stored Name and a DisplayName.
            var typed = new MgmtAppCounterModel(null, new MgmtCounter()) { DisplayName = "Rechnungen" };
            var stored = new MgmtAppCounterModel(null, new MgmtCounter { Name = "Lfd", DisplayName = "Angebote" });
            // A positive result shows the typed model is not ordered by its empty stored name,
            // which would sort it first. "Rechnungen" orders after both "Lfd" and "Angebote".
            Assert.True(typed.CompareTo(stored) > 0);
        }

        [Fact]
        public void AnEditOfTheExtendedConfigurationText_OfAView_IsAChange()
        {
            // GetUninitializedObject skips the constructor, so every field stays at its default
            // until reflection sets it below.
            var model = (MgmtEditViewPartModel)FormatterServices.GetUninitializedObject(typeof(MgmtEditViewPartModel));
            typeof(MgmtEditViewPartModel).GetField("m_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, new MgmtView());
            // The baseline text goes into the non-public InitExtConfiguration, and the edits below
            // are judged against it.
            typeof(MgmtEditViewPartModel).GetProperty("InitExtConfiguration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, "{}");
            model.ExtConfiguration = "{}";
            // The same text as the baseline is no change.
            Assert.False(model.HasChanges);
            // A differing text, here a rows setting of 10, must raise the flag so that the view's
            // settings are saved.
            model.ExtConfiguration = "{\"rows\":10}";
            Assert.True(model.HasChanges);
        }

        [Fact]
        public void AViewWithSchedulerSettings_KeepsItsPhoneColumnOnSave()
        {
            // With scheduler settings UpdateData leaves the phone model null.
            var phone = new MgmtViewColumn { Type = MgmtViewColumnType.Expression, ExtendedConfiguration = ERPUtil.ExtendedConfigurationPhone };
            // The add-on, cache and model are each created without constructors and then linked by
            // reflection: model.ElementCache to cache, cache.Addon to addon, addon.ERPConnection
            // to an ERPDummyConnection.
            var addon = (MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon));
            typeof(MelnoTec.DMS.ClientPlugin.ERP.ConnectionAddon).GetProperty("ERPConnection").SetValue(addon, new ERPDummyConnection());
            var cache = (MelnoTec.DMS.ClientPlugin.ERP.MgmtCache)FormatterServices.GetUninitializedObject(typeof(MelnoTec.DMS.ClientPlugin.ERP.MgmtCache));
            typeof(MelnoTec.DMS.ClientPlugin.ERP.MgmtCache).GetProperty("Addon").SetValue(cache, addon);
            var model = (MgmtEditViewPartModel)FormatterServices.GetUninitializedObject(typeof(MgmtEditViewPartModel));
            // The view holds only the phone column, so a dropped column would leave Columns empty.
            typeof(MgmtEditViewPartModel).GetField("m_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, new MgmtView { Columns = new[] { phone }, ViewConfig = new ERPViewConfiguration() });
            typeof(MgmtEditViewPartModel).GetProperty("ElementCache").SetValue(model, cache);
            // GetView is non-public and builds the view that is saved. Invoke with null passes no
            // arguments.
            var saved = (MgmtView)typeof(MgmtEditViewPartModel).GetMethod("GetView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
            // Exactly one column must come back: the phone column may be neither dropped nor
            // doubled.
            Assert.Single(saved.Columns);
        }

        [Fact]
        public void AnExportSetupSavedWithoutFields_KeepsTheFieldsOfItsType()
        {
            var defaults = new[] { new MgmtExportField { Name = "Amount" } };
            // Only MergeFields is called, so the model is created without its constructor and none
            // of its fields are set.
            var model = FormatterServices.GetUninitializedObject(typeof(MgmtEditExportConfigsModel));
            // The stored fields are null, and the type's default fields are passed second.
            var merged = (MgmtExportField[])typeof(MgmtEditExportConfigsModel).GetMethod("MergeFields", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(model, new object[] { null, defaults });
            // Assert.Equal compares the arrays element by element, so the single Amount field must
            // come back.
            Assert.Equal(defaults, merged);
        }
    }
}
