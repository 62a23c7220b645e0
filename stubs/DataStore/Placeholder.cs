// Stand-in for DataStore: the app only imports the namespace (S/Views/ManagePassangerPage.xaml.cs).
namespace DataStore
{
    internal static class Placeholder { }
}
