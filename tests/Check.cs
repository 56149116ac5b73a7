using System.Linq;
using Xunit;

static class Check
{
  // Asserts that the numbers agree to 4 decimals.
  public static void Near(double[] expected, double[] actual)
  {
    Assert.Equal(expected, actual.Select(x => System.Math.Round(x, 4)).ToArray());
  }
}
