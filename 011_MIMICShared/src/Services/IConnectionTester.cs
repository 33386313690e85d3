namespace MIMICShared.Services
{
    /// <summary>
    /// Define the contract for the IConnectionTester.
    /// This contract establish the connection tetsing
    /// endpoints for the web API services.
    /// </summary>
    public interface IConnectionTester
    {
        /// <summary>
        /// Gets the URL for connection testing against DataAPI's MarketplaceController.GetEntitlementTest endpoint
        /// </summary>
        /// <returns>DataAPI url</returns>
        string GetEntitlementForMarketplaceUrl();

        /// <summary>
        /// Begins the request for entitlement check against DataAPI for entitlement for rolloverDataType
        /// </summary>
        string RetrieveEntitlementForMarketplace(string strUrl);

        /// <summary>
        /// Gets the URL for connection testing against DirectAPI's MarketplaceTestController.RelTest endpoint
        /// </summary>
        /// <returns>DirectAPI url</returns>
        string GetDirectTestUrl();

        /// <summary>
        /// Will call the relTest controller for the Mim URL and will
        /// verify that it can connect to relDatabase.
        /// </summary>
        /// <returns>String containing the result of the relTest call. This string will be
        /// empty if the connection fails.
        /// </returns>
        string RetrieveDataFromDirect(string strUrl);

        /// <summary>
        /// Gets the URL for connection testing against DirectAPI's MarketplaceTestController.UIProfileTest endpoint
        /// </summary>
        string GetEntitlementForMimUrl();

        /// <summary>
        /// Begins the request for entitlement check against DirectAPI for entitlmenet for Mim
        /// </summary>
        string RetrieveEntitlementForMim();

        /// <summary>
        /// Gets the URL for connection testing against DataAPI's MarketplaceController.GetEntitlementRtdTest endpoint
        /// </summary>
        /// <returns>Modulus service url</returns>
        string GetEntitlementForRtdUrl();
        
        /// <summary>
        /// Begins the request for entitlement check against ModulusSubscriptionService for RTD
        /// </summary>
        /// <param name="strUrl">Url to check entitlement</param>
        string RetrieveEntitlementForRtd(string strUrl);
    }
}
