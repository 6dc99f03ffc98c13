/*
 * Request payload whose w field carries the word sent to WebApiProxy.
 */
namespace Plugin.Exam.Qs.UtilityModels
{
    public class GetWordAudioModel
    {
        public string w { get; set; }
    }
}
