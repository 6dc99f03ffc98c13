/*
 * Groups dialogue and rank lists with a textBox typed as object, so any value fits.
 */
using System.Collections.Generic;

namespace ST.Models.Paper
{
    public class Previewlist
    {
        public List<Dialogue> dialogue { get; set; }
        public List<Rank> rank { get; set; }
        public object textBox { get; set; }
    }
}
