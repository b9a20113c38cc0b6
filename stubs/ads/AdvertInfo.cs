// Stand-in for the advertisement web service: the advert that it answers with.
namespace SqlScripter.com.obsatra.ads {
  public class AdvertInfo {
    public bool Visible { get; set; }

    public string ImageLocation { get; set; }

    public string Text { get; set; }

    public string LinkTo { get; set; }

    public int LinkAreaStart { get; set; }

    public int LinkAreaLength { get; set; }
  }
}
