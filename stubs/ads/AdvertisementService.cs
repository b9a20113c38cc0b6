// Stand-in for the advertisement web service that the program asks for its advert panel. The real
// service is not reachable from here, so this one reaches no network and answers that there is no advert.
namespace SqlScripter.com.obsatra.ads {
  public class AdvertisementService {
    public AdvertInfo GetAdvertInfo(string userId, string appName) {
      return null;
    }
  }
}
