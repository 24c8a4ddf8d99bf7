/*
 * Calls player methods by type and method name inside one process to check that GetIsPro stays
 * false until CompletePurchaseForTest accepts pro_version.
 */
using Xunit;

[Collection("in-process")]
public class StoreTests
{
    [Fact]
    public void TheStoreAnswersUnpaidUntilATestsOwnPurchaseSetsPro()
    {
        using (IsolatedPlayer aPlayer = new IsolatedPlayer())
        {
            aPlayer.Run("frames 10");
            Assert.False((bool)aPlayer.Call("TTGlobals", "GetIsPro"));
            // A purchase of another product id returns false and leaves GetIsPro false.
            Assert.False((bool)aPlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "another_product"));
            Assert.False((bool)aPlayer.Call("TTGlobals", "GetIsPro"));

            Assert.True((bool)aPlayer.Call("UnityEngine.Purchasing.StandInStore", "CompletePurchaseForTest", "pro_version"));
            Assert.True((bool)aPlayer.Call("TTGlobals", "GetIsPro"));
        }
    }
}
