extern alias DorvetecApp;

using System.Collections.Generic;
using System.ComponentModel;
using DorvetecApp::App.EditHelpers;
using Xunit;
using UnitConverter = DorvetecApp::TransformScopes.UnitConverter;

namespace Dorvetec.Tests.Tables
{
    public class TableColumnRulesTests
    {
        [Fact]
        public void A_views_own_change_holds_back_the_inner_lists_changes_until_its_scope_ends()
        {
            var rows = new BindingList<string> { "a" };
            var view = new CompositeBindingList<string>(new IBindingList[] { rows });
            var seen = new List<ListChangedType>();
            view.ListChanged += (sender, e) => seen.Add(e.ListChangedType);

            using (view.c())
            {
                rows.Add("b");
            }
            rows.Add("c");

            Assert.Equal(new[] { ListChangedType.ItemAdded }, seen.ToArray());
        }

        [Fact]
        public void A_unit_kind_keeps_its_number_between_the_model_and_the_add_in_api()
        {
            Assert.Equal(GalteZa.DorvetecUnitType.Mass, UnitConverter.ToApiUnitType(Dorvetec.DorvetecEnums.UnitType.Weight));
            Assert.Equal(Dorvetec.DorvetecEnums.UnitType.WeightFlowRate, UnitConverter.A(GalteZa.DorvetecUnitType.MassFlowRate));
        }

        [Fact]
        public void The_first_currency_per_hour_converts_by_its_currency_factor()
        {
            var units = new DorvetecApp::AutoCompleteProviders.UnitConversionsSet(() => null);
            var first = new DorvetecApp::AutoCompleteProviders.ProjectContext.CurrencyConversion(DorvetecApp::App.Support2.CurrencyConverter.FindCurrency(DorvetecApp::App.Support2.CurrencyConverter.GetCodes()[0]));
            first.SetConversionFactor(4.0);
            units.CurrencyConversions.Conversions.Add(first);

            Assert.Equal(8.0, DorvetecApp::Csv.UnitConverter.ConvertToBase(Dorvetec.DorvetecEnums.UnitType.Currency, 0, units, 2.0));
            Assert.Equal(8.0, DorvetecApp::Csv.UnitConverter.ConvertToBase(Dorvetec.DorvetecEnums.UnitType.CurrencyPerTimeUnit, 0, units, 2.0));
        }
    }
}
