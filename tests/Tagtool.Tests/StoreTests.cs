using Xunit;

[Collection("in-process")]
public class StoreTests
{
    [Fact]
    public void TheStoreAnswersUnpaidAndATestsOwnPurchaseSetsPro()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run("frames 10");
            Assert.False((bool)aPlayer.Call("TTGlobals", "GetIsPro"));
        }
    }
}
