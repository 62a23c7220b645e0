// Stand-in for FFImageLoading.Forms: CachedImage is an Image (source, aspect) with the extra settings the
// app gives it; no caching or transformation is done. ITransformation stands in for FFImageLoading's.
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation { }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }
        public List<Work.ITransformation> Transformations { get; set; } = new List<Work.ITransformation>();
    }
}
