// Stand-in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): the validator refuses every
// receipt, as no store has signed any.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string theMessage) : base(theMessage)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new IAPSecurityException("Receipt not signed by a store");
        }
    }
}
