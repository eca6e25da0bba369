using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A stored list filter (a view's selection filter, a menu entry's count filter) as the plug-in turns it into
    /// what the ERP server is asked: GridDateFilterSubstitutor.Substitute with the add-on's filter functions
    /// (CustomFilterFunctions, the current user's name and groups).
    /// </summary>
    public class FilterSubstitutionTests
    {
        // The add-on registers the functions under their Name (a hidden string); the filter names them the same way.
        private static Dictionary<string, IERPCustomFunction> Functions() => new Dictionary<string, IERPCustomFunction>
        {
            ["CurrentUserName"] = new CurrentUserName("anna"),
            ["CurrentUserGroups"] = new CurrentUserGroups(new List<string> { "Sales", "Staff" }),
        };

        private static (object From, object To) Range(CriteriaOperator criteria, string property)
        {
            var parts = Assert.IsType<GroupOperator>(criteria).Operands.Cast<BinaryOperator>().ToArray();
            Assert.All(parts, p => Assert.Equal(property, ((OperandProperty)p.LeftOperand).PropertyName));
            Assert.Equal(new[] { "GreaterOrEqual", "Less" }, parts.Select(p => p.OperatorType.ToString()));
            return (((OperandValue)parts[0].RightOperand).Value, ((OperandValue)parts[1].RightOperand).Value);
        }

        [Fact]
        public void RelativeDateIntervalsBecomeFixedHalfOpenRanges()
        {
            var today = Range(GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse("IsOutlookIntervalToday([due])"), Functions()), "due");
            Assert.Equal((DateTime.Today, DateTime.Today.AddDays(1)), ((DateTime)today.From, (DateTime)today.To));

            var yesterday = Range(GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse("IsOutlookIntervalYesterday([due])"), Functions()), "due");
            Assert.Equal((DateTime.Today.AddDays(-1), DateTime.Today), ((DateTime)yesterday.From, (DateTime)yesterday.To));

            // Last week: the seven days before the start of this week (the culture's first day).
            var lastWeek = Range(GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse("IsOutlookIntervalLastWeek([due])"), Functions()), "due");
            var from = (DateTime)lastWeek.From;
            Assert.Equal(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek, from.DayOfWeek);
            Assert.Equal(from.AddDays(7), (DateTime)lastWeek.To);
            Assert.True(from.AddDays(7) <= DateTime.Today && DateTime.Today < from.AddDays(14));

            var beyond = Assert.IsType<BinaryOperator>(GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse("IsOutlookIntervalBeyondThisYear([due])"), Functions()));
            Assert.Equal(BinaryOperatorType.GreaterOrEqual, beyond.OperatorType);
            Assert.Equal(new DateTime(DateTime.Now.Year + 1, 1, 1), ((OperandValue)beyond.RightOperand).Value);
        }

        [Fact]
        public void TheUsersFunctionsBecomeTheirValuesAndOtherPartsStay()
        {
            var filter = CriteriaOperator.And(
                new BinaryOperator(new OperandProperty("owner"), new FunctionOperator("CurrentUserName"), BinaryOperatorType.Equal),
                new InOperator(new OperandProperty("team"), new CriteriaOperator[] { new FunctionOperator("CurrentUserGroups"), new OperandValue("Board") }),
                CriteriaOperator.Parse("[amount] > 100"),
                new BinaryOperator(new OperandProperty("region"), new FunctionOperator("NotAFilterFunction"), BinaryOperatorType.Equal));

            var parts = Assert.IsType<GroupOperator>(GridDateFilterSubstitutor.Substitute(filter, Functions())).Operands.ToArray();

            Assert.Equal("anna", ((OperandValue)((BinaryOperator)parts[0]).RightOperand).Value);
            // A function giving a list is spread into the list, one value per group.
            Assert.Equal(new object[] { "Sales", "Staff", "Board" }, ((InOperator)parts[1]).Operands.Cast<OperandValue>().Select(o => o.Value));
            Assert.Equal("[amount] > 100", parts[2].ToString());
            // A function the add-on does not know is left for the server.
            var unknown = Assert.IsType<FunctionOperator>(((BinaryOperator)parts[3]).RightOperand);
            Assert.Equal(FunctionOperatorType.Custom, unknown.OperatorType);
        }
    }
}
