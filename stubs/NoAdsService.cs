// Stand-in for the store product "no ads": it is never bought, so it grants nothing.
public class NoAdsService
{
}
