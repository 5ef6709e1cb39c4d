/*
 * Clears all session data, removing the role the data page requires, and returns to login.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
namespace RestaurantWeb2.Pages;

public class LogoutModel : PageModel {
    public IActionResult OnGet() {
        HttpContext.Session.Clear();
        return RedirectToPage("/Index");
    }
}
