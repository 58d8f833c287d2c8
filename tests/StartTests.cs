using Xunit;

/// <summary>
/// The start's steps on the play scene: the catch reeled in at sea is sold at the shop and pays for
/// the first engine upgrade.
/// </summary>
public class StartTests : GameTest
{
    [Fact]
    public void TheStartSellsItsCatchAndBuysTheEngineUpgrade()
    {
        PlayScene scene = PlayScene.Build();

        FishData caught = Program.Play(scene, line => { });

        Assert.Empty(scene.storage.Storage);
        Assert.Equal(0f, scene.storage.StoredMass);
        // The first engine level costs 2^0 * 20 = 20.00, paid from the sale.
        Assert.Equal(1, scene.upgrades.EngineLevel);
        Assert.Equal(caught.Value - 20f, scene.money.Value);
        Assert.Equal("$" + (caught.Value - 20f).ToString("0.00"), scene.moneyText.text);
    }
}
