/// <summary>
/// Starts the web app with Razor Pages and session state. UseSession precedes MapRazorPages so that
/// page handlers can read and write the stored role.
/// </summary>
internal class Program {
    private static void Main(string[] args) {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddRazorPages();
        builder.Services.AddSession();
        var app = builder.Build();
        app.UseStaticFiles();
        app.UseRouting();
        app.UseSession();
        app.MapRazorPages();
        app.Run();
    }
}
