using System;
using System.Windows.Controls;
using Flashlight;
using PhoneStandIn;

// Starts Flashlight on the stand-in phone, prints what its main page shows, then closes it.
class Program
{
    static void Main()
    {
        PhoneHost.Launch<App>();
        var page = (MainPage)PhoneHost.Page;
        Console.WriteLine(((TextBlock)page.FindName("TextBlockStrobe")).Text);
        Console.WriteLine(((TextBlock)page.FindName("TextBlockBatteryPercentage")).Text);
        Console.WriteLine("Torch: " + (PhoneHost.TorchLit ? "lit" : "dark"));
        Console.WriteLine("Primary tile count: " + PhoneHost.PrimaryTile.Data?.Count);
        PhoneHost.Close();
    }
}
