namespace NorlaRio
{
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
