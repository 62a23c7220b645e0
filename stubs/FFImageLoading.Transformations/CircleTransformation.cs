// Stand-in for FFImageLoading.Transformations: the circle crop the app asks for; nothing is drawn.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : FFImageLoading.Work.ITransformation { }
}
