using Yummy.List;

namespace Yummy.Tests;

public class SetupTests
{
    [Fact]
    public void Cultivar_description_must_be_1_to_30_characters()
    {
        Assert.True(Cultivar.IsValidDescription(new string('a', 30)));
        Assert.False(Cultivar.IsValidDescription(""));
        Assert.False(Cultivar.IsValidDescription(new string('a', 31)));
    }
}
