/*
 * Holds one scoring record with settable properties: nested result and parameter objects,
 * identifiers, response time, audio location, reference text and an integer eof value.
 */
namespace ST.Models.Another.ScoreAnother
{
    public class Rootobject
    {
        public ResultB result { get; set; }
        public string applicationId { get; set; }
        public string recordId { get; set; }
        public ParamsB _params { get; set; }
        public string dtLastResponse { get; set; }
        public string audioUrl { get; set; }
        public string refText { get; set; }
        public int eof { get; set; }
        public string tokenId { get; set; }
    }
}
