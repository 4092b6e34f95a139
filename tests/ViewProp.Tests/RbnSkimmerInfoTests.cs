/*
 * Checks that a call's grid is taken from RBN skimmer info only when the stored grid is valid;
 * otherwise Call.Lookup returns a null Grid.
 */
using System.Collections.Generic;
using Xunit;
using ViewProp;

public class RbnSkimmerInfoTests
{
    [Theory]
    [InlineData("K9RBA", "FN42", "FN42")]
    [InlineData("K9RBB", "fn42ab", "fn42ab")]
    [InlineData("K9RBC", "SS42", null)]
    [InlineData("K9RBD", "FN4", null)]
    [InlineData("K9RBE", "F142", null)]
    [InlineData("K9RBF", "", null)]
    public void LookupTakesOnlyValidSkimmerGrids(string call, string grid, string expected)
    {
        // The whole RbnInfo table is replaced, so each row sees only its own skimmer, with the
        // invalid grids SS42, FN4, F142 and empty.
        RbnSkimmerInfo.RbnInfo = new Dictionary<string, RbnSkimmerInfo> { { call, new RbnSkimmerInfo { call = call, grid = grid } } };

        Assert.Equal(expected, Call.Lookup(call).Grid);
    }
}
