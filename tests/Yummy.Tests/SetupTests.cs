/*
 * Checks input rules of two list types: the length range a Cultivar description must fall in, and
 * how Customer splits its To, Cc and Bcc email strings into single addresses.
 */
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

    [Fact]
    public void Customer_email_lists_separated_by_comma_and_space_give_only_the_addresses()
    {
        // The three email strings use comma-space, semicolon-space and space-comma, and each must
        // give the same kind of trimmed two-address list.
        var customer = new Customer(1, "Fresh Shop", null, true, null, null, null, null, null, null, null, null, null, null, null, null,
            null, null, null, "ann@shop.example, orders@shop.example", "bo@shop.example; cy@shop.example", "dee@shop.example ,eve@shop.example",
            null, null, null, null, null, null);

        Assert.Equal(["ann@shop.example", "orders@shop.example"], customer.GetEmailTos());
        Assert.Equal(["bo@shop.example", "cy@shop.example"], customer.GetEmailCcs());
        Assert.Equal(["dee@shop.example", "eve@shop.example"], customer.GetEmailBccs());
    }
}
