/*
 * Builds a named data set with one field-name pattern of each matching kind. It then checks which
 * display name GetFieldDisplayName returns for a field given as its name parts.
 */
using MelnoTec.Reporting;
using Xunit;

namespace Program.Tests.Reporting
{
    public class FieldNameTests
    {
        [Fact]
        public void FieldDisplayNameIsFoundByPattern()
        {
            var ds = new NamedDataSet("Kunden");
            ds.FieldNames.Add(new FieldName("Kunde.", "Kundenfeld", MatchingType.Beginn));
            ds.FieldNames.Add(new FieldName("Name", "Kundenname", MatchingType.End));
            ds.FieldNames.Add(new FieldName("Auftrag.Nr", "Auftragsnummer", MatchingType.Complete));
            ds.FieldNames.Add(new FieldName(@"^Pos\d+$", null, "Position", MatchingType.Regex));

            // Ending and complete patterns are tried before beginnings and regular expressions.
            Assert.Equal("Kundenname", ds.GetFieldDisplayName(new[] { "Kunde", "Name" }));
            // "Kunde" plus "Ort" meets no ending or complete pattern, so the beginning pattern
            // "Kunde." gives the name.
            Assert.Equal("Kundenfeld", ds.GetFieldDisplayName(new[] { "Kunde", "Ort" }));
            Assert.Equal("Auftragsnummer", ds.GetFieldDisplayName(new[] { "Auftrag", "Nr" }));
            // The complete pattern needs the whole name, so the extra "2" misses it; with no other
            // match, the field's own name comes back.
            Assert.Equal("Auftrag.Nr2", ds.GetFieldDisplayName(new[] { "Auftrag.Nr2" }));
            // The anchored regex matches "Pos" followed by digits and nothing else.
            Assert.Equal("Position", ds.GetFieldDisplayName(new[] { "Pos12" }));
            // Case counts, and a field no pattern matches keeps its own last name.
            Assert.Equal("name", ds.GetFieldDisplayName(new[] { "Lager", "name" }));
        }
    }
}
