namespace Valbezo
{
	// An ad network that pays coins for offers (offerwall, videos), as Ads names it when it reports coins. There
	// is none on this player (see Ads).
	public interface IAdsOfferProvider
	{
	}
}
