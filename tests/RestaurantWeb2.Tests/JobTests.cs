/*
 * Runs the web program in memory through one shared WebApplicationFactory and drives it over HTTP
 * as a browser would, then checks the returned HTML and sometimes the PostgreSQL tables directly.
 * Before each test, the constructor empties the four tables and resets their identity counters, so
 * the first row of every table gets id 1. Every form post first fetches its page to scrape the
 * antiforgery token, then posts with the same client. That client keeps its session cookie between
 * calls. LogIn and Save build on Post, so tests read as login, add or edit, then check the page.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;
using Xunit;
namespace RestaurantWeb2.Tests;

// One test a job of shared/jobs.md, through the real program against the PostgreSQL of db/start.sh.
public class JobTests {
    /// <summary>
    /// Static so all tests share one in-memory server; xUnit builds a new class instance per test,
    /// so the constructor still runs before each one.
    /// </summary>
    static readonly WebApplicationFactory<Program> app = new();
    /// <summary>
    /// RESTART IDENTITY makes hard-coded ids such as id=1 in the edit and delete tests refer to the
    /// first row a test inserted.
    /// </summary>
    public JobTests() => Scalar("TRUNCATE \"Персонал\",\"Блюда\",\"Склад\",\"Заказы\" RESTART IDENTITY CASCADE");
    /// <summary>
    /// Opens a fresh connection per call and returns the first column of the first row.
    /// </summary>
    static object? Scalar(string sql) { using var cn = Db.Conn(); cn.Open(); return new NpgsqlCommand(sql, cn).ExecuteScalar(); }
    /// <summary>
    /// With redirects off, tests can read the 302 status and its Location header instead of the
    /// followed page.
    /// </summary>
    HttpClient Client() => app.CreateClient(new() { AllowAutoRedirect = false });
    /// <summary>
    /// Decoding entities lets assertions compare Cyrillic text and quotes literally.
    /// </summary>
    static async Task<string> Get(HttpClient c, string url) => WebUtility.HtmlDecode(await c.GetStringAsync(url));
    static async Task<HttpResponseMessage> Post(HttpClient c, string url, Dictionary<string,string> form) {
        var page = await c.GetStringAsync(url);
        // The regex expects the hidden field's attributes in the order name, type, value; the
        // token is paired with the antiforgery cookie this same client received.
        form["__RequestVerificationToken"] = Regex.Match(page, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        return await c.PostAsync(url, new FormUrlEncodedContent(form));
    }
    async Task<HttpClient> LogIn(string role) {
        var c = Client();
        // In these tests the password equals the role name, e.g. admin/admin.
        var r = await Post(c, "/", new() { ["role"] = role, ["pass"] = role });
        Assert.StartsWith("/Data", r.Headers.Location?.OriginalString);
        return c;
    }
    static async Task<string> Save(HttpClient c, string table, int id, params string[] vals) {
        // Maps values to positional fields: ("Мука","10","45.5") becomes f1=Мука, f2=10, f3=45.5.
        var form = vals.Select((v, i) => (k: $"f{i + 1}", v)).ToDictionary(p => p.k, p => p.v);
        form["table"] = table; form["editId"] = id.ToString();
        // A positive id posts to the edit URL for that row; zero posts to the add URL.
        var r = await Post(c, $"/Data?table={table}&action=" + (id > 0 ? $"edit&id={id}" : "add"), form);
        return WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync());
    }

    [Fact] public async Task LogIn_RightPairRedirects_WrongPairSaysWrongPassword() {
        var c = Client();
        Assert.Contains("name=\"pass\"", await Get(c, "/"));
        var r = await Post(c, "/", new() { ["role"] = "admin", ["pass"] = "manager" });
        Assert.Contains("Неверный пароль", WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync()));
        await LogIn("manager");
    }
    [Fact] public async Task Guard_DataWithoutSessionRedirectsToLogin() {
        var r = await Client().GetAsync("/Data?table=Блюда");
        Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
        Assert.Equal("/", r.Headers.Location?.OriginalString);
    }
    [Fact] public async Task AddAndBrowse_TypedValuesListedInOrder() {
        var c = await LogIn("manager");
        // The comma in "1234,5" is accepted as a decimal separator, and the listing later shows it
        // as 1234.5.
        Assert.Contains("Добавлено.", await Save(c, "Персонал", 0, "Петров", "1990", "повар", "1234,5", "", "", ""));
        await Save(c, "Персонал", 0, "Иванов", "", "", "99.5", "", "", "");
        Assert.Contains("Добавлено.", await Save(c, "Заказы", 0, "З-1", "2026-12-13", "2"));
        // Although the table name is unknown, the assertions expect the staff table's columns and
        // rows.
        var staff = await Get(c, "/Data?table=Нет");
        Assert.Contains("<th>паспортные_данные</th>", staff);
        Assert.Matches("<td>1</td>\\s*<td>Петров</td>\\s*<td>1990</td>\\s*<td>повар</td>\\s*<td>1234.5</td>[\\s\\S]*<td>Иванов</td>", staff);
        Assert.Contains("<td>З-1</td>", await Get(c, "/Data?table=Заказы"));
        // Иванов is id 2 because of the identity reset; his empty birth year must be stored as
        // NULL.
        Assert.Equal(true, Scalar("SELECT (SELECT \"год_рождения\" IS NULL FROM \"Персонал\" WHERE \"id_персонала\"=2) AND (SELECT \"дата_заказа\"='2026-12-13' FROM \"Заказы\")"));
    }
    [Fact] public async Task Search_SecondColumnAnyCase() {
        var c = await LogIn("waiter");
        await Save(c, "Блюда", 0, "Борщ", "суп", "300");
        await Save(c, "Блюда", 0, "Щи", "борщевой суп", "250");
        // Щи mentions борщ only in its description, so its absence shows the search looks at one
        // column.
        var page = await Get(c, "/Data?table=Блюда&search=бОРЩ");
        Assert.Contains("<td>Борщ</td>", page);
        Assert.DoesNotContain("<td>Щи</td>", page);
    }
    [Fact] public async Task Edit_FormFilledThenRowUpdated() {
        var c = await LogIn("manager");
        await Save(c, "Склад", 0, "Мука", "10", "45.5");
        var form = await Get(c, "/Data?table=Склад&action=edit&id=1");
        Assert.Contains("name=\"f1\" value=\"Мука\"", form);
        var page = await Save(c, "Склад", 1, "Мука ржаная", "12", "50");
        Assert.Contains("Обновлено.", page);
        Assert.Matches("<td>1</td>\\s*<td>Мука ржаная</td>\\s*<td>12</td>\\s*<td>50</td>", page);
    }
    [Fact] public async Task Delete_OnlyAdminRemovesRow() {
        var waiter = await LogIn("waiter");
        await Save(waiter, "Блюда", 0, "Плов", "горячее", "350");
        Assert.DoesNotContain("Удалить", await Get(waiter, "/Data?table=Блюда"));
        const string del = "/Data?table=Блюда&action=add&id=1&handler=Delete"; // action=add: the page the token comes from has a form
        var r = await Post(waiter, del, new());
        // The waiter's delete post gets back a page that still lists the dish.
        Assert.Contains("<td>Плов</td>", WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync()));
        var admin = await LogIn("admin");
        Assert.Contains("<td>Плов</td>", await Get(admin, "/Data?table=Блюда&action=delete&id=1"));
        r = await Post(admin, del, new());
        var page = WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync());
        Assert.Contains("Удалено.", page);
        Assert.DoesNotContain("<td>Плов</td>", page);
    }
    [Fact] public async Task BadInput_WritesNothingAndShowsError() {
        var c = await LogIn("admin");
        // "тысяча" cannot be read as a year, so the insert is refused and the form page is shown
        // again.
        var page = await Save(c, "Персонал", 0, "Петров", "тысяча");
        Assert.Contains("color:red\">Ошибка: ", page);
        Assert.Contains("<th>фио</th>", page);
        Assert.Contains("Ошибка: ", await Save(c, "Заказы", 0, "З-9", "2026-12-13", "99"));
        // A total of zero proves that neither rejected insert left a row.
        Assert.Equal(0L, Scalar("SELECT (SELECT count(*) FROM \"Персонал\")+(SELECT count(*) FROM \"Заказы\")"));
    }
    [Fact] public async Task LogOut_ClearsSession() {
        var c = await LogIn("admin");
        Assert.Equal("/", (await c.GetAsync("/Logout")).Headers.Location?.OriginalString);
        // After logout, the same client's cookie no longer opens /Data.
        Assert.Equal(HttpStatusCode.Redirect, (await c.GetAsync("/Data")).StatusCode);
    }
    [Fact] public async Task ErrorPage_ShowsRequestId() =>
        Assert.Matches("Request ID: <code>\\S+</code>", await Get(Client(), "/Error"));
}
