/*
 * Runs ExpressionProcessing.ProcessExpression and Process against variables that Vars builds fresh
 * for each call, and checks both the value and the type of each result. Arithmetic results come
 * back as decimal (12m), while a member or indexer read keeps its source type (int 5), so each
 * expected value carries the matching literal suffix. RegisterFunction is static, so the test that
 * adds functions removes them again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common.Expression;
using Xunit;

namespace Program.Tests.Expression
{
    public class ExpressionProcessingTests
    {
        /// <summary>
        /// Name is a public field and Age and Tags are properties, so member access is checked on
        /// both kinds; Greet's optional parameter backs the missing-argument test.
        /// </summary>
        public class Person
        {
            public string Name;
            public int Age { get; set; }
            public List<string> Tags { get; set; }
            public string Greet(string greeting = "Hi") { return greeting + " " + Name; }
        }

        /// <summary>
        /// Returns a new EvaluationVars on every call, so a test that adds a variable (as "none"
        /// below) leaves the others untouched. The LINQ tests depend on these people: Ann is 30
        /// with tags x and Ann, and Bob is 20 with tag Ann.
        /// </summary>
        private static EvaluationVars Vars()
        {
            return new EvaluationVars
            {
                ["a"] = 5,
                ["s"] = "Hallo",
                ["list"] = new List<int> { 3, 1, 2 },
                ["map"] = new Dictionary<string, object> { { "k", "v" } },
                ["people"] = new List<Person>
                {
                    new Person { Name = "Ann", Age = 30, Tags = new List<string> { "x", "Ann" } },
                    new Person { Name = "Bob", Age = 20, Tags = new List<string> { "Ann" } },
                },
            };
        }

        [Fact]
        public void EvaluatesVariablesOperatorsMembersIndexersAndFunctions()
        {
            // (5+1)*2 = 12, and arithmetic gives a decimal, whereas s.Length on the next line
            // stays an int.
            Assert.Equal(12m, ExpressionProcessing.ProcessExpression("(a+1)*2", Vars()));
            Assert.Equal(5, ExpressionProcessing.ProcessExpression("s.Length", Vars()));
            // Indexers are zero-based: list is 3,1,2, so [1] is 1.
            Assert.Equal(1, ExpressionProcessing.ProcessExpression("list[1]", Vars()));
            Assert.Equal("v", ExpressionProcessing.ProcessExpression("map[\"k\"]", Vars()));
            Assert.Equal("Bob", ExpressionProcessing.ProcessExpression("people[1].Name", Vars()));
            // substr takes a start and a length: two characters of Hallo from index 1 give al.
            Assert.Equal("al", ExpressionProcessing.ProcessExpression("substr(s,1,2)", Vars()));
            // ^ joins strings.
            Assert.Equal("HALLO!", ExpressionProcessing.ProcessExpression("upper(s) ^ \"!\"", Vars()));
            // Evaluated from the inside out: replace turns a;b into a,b, split on the comma gives
            // a and b, and join with - gives a-b.
            Assert.Equal("a-b", ExpressionProcessing.ProcessExpression("join(split(replace(\"a;b\",\";\",\",\"),\",\"),\"-\")", Vars()));
            // regex takes the pattern first and the input second; Hallo matches ^H, so the
            // negation gives false.
            Assert.Equal(false, ExpressionProcessing.ProcessExpression("!regex(\"^H\",s)", Vars()));
            Assert.Equal("big", ExpressionProcessing.ProcessExpression("a>3 ? \"big\" : \"small\"", Vars()));
        }

        [Fact]
        public void DivisionAndModuloBindTighterThanSubtraction()
        {
            // 10/2-3 = 5-3 = 2; if subtraction bound tighter, it would be 10/(-1) = -10.
            Assert.Equal(2m, ExpressionProcessing.ProcessExpression("10/2-3", Vars()));
            Assert.Equal(-1m, ExpressionProcessing.ProcessExpression("1-6/3", Vars()));
            Assert.Equal(2m, ExpressionProcessing.ProcessExpression("7%4-1", Vars()));
            // a-10/2 = 5-5 = 0.
            Assert.Equal(0m, ExpressionProcessing.ProcessExpression("a-10/2", Vars()));
            // A minus right after another operator is the sign of the number that follows.
            Assert.Equal(-5m, ExpressionProcessing.ProcessExpression("10/-2", Vars()));
            // The remainder takes the sign of the dividend, so 7 % -3 is 1.
            Assert.Equal(1m, ExpressionProcessing.ProcessExpression("7%-3", Vars()));
            Assert.Equal(-6m, ExpressionProcessing.ProcessExpression("2*-3", Vars()));
            // The sign binds only to the 3, so this is (2*-3)-1 = -7, and the second minus is a
            // subtraction.
            Assert.Equal(-7m, ExpressionProcessing.ProcessExpression("2*-3-1", Vars()));
        }

        [Fact]
        public void ConditionalWithAMissingPartIsAnError()
        {
            Assert.Equal("small", ExpressionProcessing.ProcessExpression("a>9 ? \"big\" : \"small\"", Vars()));
            // a>9 is false, so the missing else part is the one that would be taken.
            Assert.Throws<ExpressionContextException>(() => ExpressionProcessing.ProcessExpression("a>9 ? \"big\" :", Vars()));
            // a>3 is true, so here the missing then part would be taken.
            Assert.Throws<ExpressionContextException>(() => ExpressionProcessing.ProcessExpression("a>3 ? : \"small\"", Vars()));
        }

        [Fact]
        public void ReplacesEmbeddedExpressionsInText()
        {
            // Each ${&{...}}$ span is replaced by its value. @ gives a length: s ^ "!" is Hallo!,
            // whose 6 characters are inserted, not the string.
            Assert.Equal("Hallo has 5 letters, 6 with !", ExpressionProcessing.Process("${&{s}}$ has ${&{s.Length}}$ letters, ${&{@(s ^ \"!\")}}$ with !", Vars()));
        }

        [Fact]
        public void CallsRegisteredFunctions()
        {
            // Plain names as the import robot registers them; the exact name wins over a
            // pattern that also matches it.
            ExpressionFunction.RegisterFunction("Escape", p => "E:" + p[0], 1, 1);
            ExpressionFunction.RegisterFunction("XMLEscape", p => "X:" + p[0], 1, 1);
            try
            {
                // Each name must reach its own function, so the result shows E: for Escape and X:
                // for XMLEscape.
                Assert.Equal("E:Hallo|X:Hallo", ExpressionProcessing.ProcessExpression("Escape(s) ^ \"|\" ^ XMLEscape(s)", Vars()));
            }
            finally
            {
                // Removing the functions in finally keeps the static registrations out of other
                // tests even when the assertion fails.
                ExpressionFunction.UnRegisterFunction("Escape");
                ExpressionFunction.UnRegisterFunction("XMLEscape");
            }
        }

        [Fact]
        public void LinqFunctionsWorkOnLists()
        {
            // Inside a list function, this is the current item.
            Assert.Equal(true, ExpressionProcessing.ProcessExpression("list.any(this==2)", Vars()));
            // where keeps the list's order (3,1,2 gives 3,2), and the items come back as objects,
            // so they are compared as an object array.
            Assert.Equal(new object[] { 3, 2 }, ((IEnumerable<object>)ExpressionProcessing.ProcessExpression("list.where(this>1)", Vars())).ToArray());
            Assert.Equal(new object[] { "Ann", "Bob" }, ((IEnumerable<object>)ExpressionProcessing.ProcessExpression("people.select(this.Name)", Vars())).ToArray());
            // orderby sorts ascending by Age, so Bob (20) comes first.
            Assert.Equal("Bob", ExpressionProcessing.ProcessExpression("people.orderby(this.Age).first().Name", Vars()));
        }

        [Fact]
        public void NestedLinqReachesOuterItemThroughDataContext()
        {
            // In the inner any, this is a tag and dataContext.this is the outer person. Ann's tags
            // x and Ann include her name, but Bob's only tag, Ann, is not Bob, so only Ann is
            // kept.
            var names = ExpressionProcessing.ProcessExpression("people.where(this.Tags.any(this == dataContext.this.Name)).select(this.Name)", Vars());

            Assert.Equal(new object[] { "Ann" }, ((IEnumerable<object>)names).ToArray());
        }

        [Fact]
        public void TypeConvertAndNew()
        {
            // type resolves a type by its full name and exposes its static members.
            Assert.Equal(int.MaxValue, ExpressionProcessing.ProcessExpression("type(\"System.Int32\").MaxValue", Vars()));
            // convert gives an int (12 on the next line, not 12m), but adding 1 to it yields the
            // decimal 13.
            Assert.Equal(13m, ExpressionProcessing.ProcessExpression("convert(\"12\",\"int\")+1", Vars()));
            Assert.Equal(12, ExpressionProcessing.ProcessExpression("convert(\"12\",\"int\")", Vars()));
            // new takes the type name first and then the constructor arguments.
            Assert.Equal("ab", ExpressionProcessing.ProcessExpression("new(\"System.Text.StringBuilder\",\"ab\").ToString()", Vars()));
        }

        [Fact]
        public void MissingArgumentsMustBeOptional()
        {
            // The omitted greeting falls back to its default Hi; Substring has no overload without
            // parameters, so calling it without arguments throws.
            Assert.Equal("Hi Ann", ExpressionProcessing.ProcessExpression("people[0].Greet()", Vars()));
            Assert.Throws<ExpressionContextException>(() => ExpressionProcessing.ProcessExpression("s.Substring()", Vars()));
        }

        [Fact]
        public void MethodReturningNullGivesNull()
        {
            // Type.GetType returns null for an unknown name, and that null is passed through
            // instead of raising an error.
            Assert.Null(ExpressionProcessing.ProcessExpression("type(\"System.Type\").GetType(\"No.Such.Type\")", Vars()));
        }

        [Fact]
        public void LengthOfAnEmptyValueIsZero()
        {
            var vars = Vars();
            // A variable set to null counts as present, unlike an unknown name, which throws (see
            // the last test); its length is 0.
            vars["none"] = null;

            Assert.Equal(0, ExpressionProcessing.ProcessExpression("@none", vars));
            Assert.Equal("0 letters", ExpressionProcessing.Process("${&{@none}}$ letters", vars));
        }

        [Fact]
        public void ErrorsReportMessageAndPosition()
        {
            // The message carries both the error text and the whole expression line.
            var ex = Assert.Throws<ExpressionContextException>(() => ExpressionProcessing.ProcessExpression("a + nope", Vars()));

            Assert.Contains("Error Message: Variable nope wasnt found!", ex.Message);
            Assert.Contains("Full Line:  a + nope", ex.Message);
            // An unknown function name throws the same exception type as an unknown variable.
            Assert.Throws<ExpressionContextException>(() => ExpressionProcessing.ProcessExpression("nofunction(1)", Vars()));
        }
    }
}
