/*
 * Serves a Razor page that lists, searches, adds, edits and deletes rows of one of four PostgreSQL
 * tables from the fixed Tbls map, for any session that holds a role. Each handler reads the role,
 * resolves the table (unknown names fall back to "Персонал"), copies its columns into Cols,
 * performs its action, then calls Load to fill Rows. Cols[0] is used as the row key, and the
 * remaining columns are the editable fields, posted as f1, f2, … in column order. Database errors
 * are caught and reported through Msg with IsErr set.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
namespace RestaurantWeb2.Pages;

public class DataModel : PageModel {
    public string Table = "", Search = "", Msg = "", Role = "";
    public bool IsErr, ShowForm;
    public int EditId;
    public List<string> Cols = new(), Vals = new();
    public List<List<string>> Rows = new();
    /// <summary>
    /// Columns whose posted text TypedVal converts to int before binding.
    /// </summary>
    static readonly HashSet<string> IntCols = new(){"год_рождения","вес_г","id_персонала"};
    /// <summary>
    /// Columns converted to decimal. Other columns stay strings, except the order date.
    /// </summary>
    static readonly HashSet<string> DecCols = new(){"оклад","вес_кг","цена_руб"};
    /// <summary>
    /// Table and column names are spliced into SQL inside double quotes, and they only ever come
    /// from this map.
    /// </summary>
    static readonly Dictionary<string,string[]> Tbls = new() {
        ["Персонал"]=new[]{"id_персонала","фио","год_рождения","должность","оклад","телефон","адрес","паспортные_данные"},
        ["Блюда"]=new[]{"id_блюда","блюдо","категория","вес_г"},
        ["Склад"]=new[]{"id_ингредиента","ингредиент","вес_кг","цена_руб"},
        ["Заказы"]=new[]{"id_заказа","код_заказа","дата_заказа","id_персонала"}
    };
    /// <summary>
    /// With no role, the user is sent to /Index. Delete needs the admin role and a POST request.
    /// Edit preloads Vals, and add opens an empty form. Load runs last, so the listing reflects any
    /// delete.
    /// </summary>
    public IActionResult OnGet(string table,string action,string search,int? id){
        Role = HttpContext.Session.GetString("role") ?? "";
        if (Role=="") return RedirectToPage("/Index");
        Table = Tbls.ContainsKey(table??"") ? table! : "Персонал";
        Search = search ?? "";
        Cols = Tbls[Table].ToList();
        if (action=="delete" && id!=null && Role=="admin" && HttpMethods.IsPost(Request.Method)) Del(id.Value);
        if (action=="edit" && id!=null) LoadEdit(id.Value);
        if (action=="add") ShowForm = true;
        Load(); return Page();
    }
    /// <summary>
    /// Routes the delete POST through OnGet with an empty search, so the same role and method
    /// checks apply and the unfiltered table is listed afterwards.
    /// </summary>
    public IActionResult OnPostDelete(string table,int? id) => OnGet(table,"delete","",id);
    /// <summary>
    /// An editId above zero updates that row, and anything else inserts a new one. The key column
    /// is never written.
    /// </summary>
    public IActionResult OnPost(string table,int editId,IFormCollection form){
        Role = HttpContext.Session.GetString("role") ?? "";
        if (Role=="") return RedirectToPage("/Index");
        Table = Tbls.ContainsKey(table??"") ? table! : "Персонал";
        Cols = Tbls[Table].ToList();
        var ins = Cols.Skip(1).ToList();
        // Form field f{i+1} feeds ins[i]. For "Блюда", f1 goes to блюдо and f3 goes to вес_г.
        var vals = ins.Select((_,i)=>form[$"f{i+1}"].ToString()).ToList();
        try {
            using var cn = Db.Conn(); cn.Open();
            if (editId>0){
                // For "Склад" this yields "ингредиент"=@p0,"вес_кг"=@p1,"цена_руб"=@p2.
                string sets = string.Join(",",ins.Select((c,i)=>$"\"{c}\"=@p{i}"));
                var cmd = new NpgsqlCommand($"UPDATE \"{Table}\" SET {sets} WHERE \"{Cols[0]}\"=@id",cn);
                for(int i=0;i<vals.Count;i++) cmd.Parameters.AddWithValue($"p{i}", TypedVal(ins[i],vals[i]));
                cmd.Parameters.AddWithValue("id",editId); cmd.ExecuteNonQuery(); Msg="Обновлено.";
            } else {
                string cs = string.Join(",",ins.Select(c=>$"\"{c}\""));
                string ds = string.Join(",",ins.Select((c,i)=>$"@p{i}"));
                var cmd = new NpgsqlCommand($"INSERT INTO \"{Table}\"({cs}) VALUES({ds})",cn);
                for(int i=0;i<vals.Count;i++) cmd.Parameters.AddWithValue($"p{i}", TypedVal(ins[i],vals[i]));
                cmd.ExecuteNonQuery(); Msg="Добавлено.";
            }
        } catch(Exception ex){ Msg="Ошибка: "+ex.Message; IsErr=true; }
        // Search is not bound on this handler, so the refreshed listing is unfiltered.
        Load();
        return Page();
    }
    /// <summary>
    /// Blank input becomes DBNull. If parsing fails, the raw string is passed through and the
    /// database decides whether to accept it.
    /// </summary>
    static object TypedVal(string col,string val) {
        if (string.IsNullOrWhiteSpace(val)) return DBNull.Value;
        if (IntCols.Contains(col) && int.TryParse(val,out int i)) return i;
        // The comma is swapped for a dot so that "12,5" parses as 12.5 under the invariant
        // culture.
        if (DecCols.Contains(col) && decimal.TryParse(val.Replace(",","."),System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out decimal d)) return d;
        if (col=="дата_заказа" && DateTime.TryParse(val,out DateTime dt)) return dt;
        return val;
    }
    /// <summary>
    /// Selects every column ordered by key. When Search is set, it keeps rows whose second column
    /// contains Search, ignoring case. Each value is stored as its string form, and NULL becomes
    /// "".
    /// </summary>
    void Load(){
        try {
            using var cn = Db.Conn(); cn.Open();
            string sel = string.Join(",",Cols.Select(c=>$"\"{c}\""));
            string sql = $"SELECT {sel} FROM \"{Table}\"";
            if (!string.IsNullOrEmpty(Search)) sql+=$" WHERE \"{Cols[1]}\" ILIKE @s";
            sql+=$" ORDER BY \"{Cols[0]}\"";
            var cmd=new NpgsqlCommand(sql,cn);
            if(!string.IsNullOrEmpty(Search)) cmd.Parameters.AddWithValue("s",$"%{Search}%");
            using var r=cmd.ExecuteReader();
            while(r.Read()){ var row=new List<string>(); for(int i=0;i<r.FieldCount;i++) row.Add(r[i]?.ToString()??""); Rows.Add(row); }
        } catch(Exception ex){ Msg="Ошибка: "+ex.Message; IsErr=true; }
    }
    /// <summary>
    /// A missing id affects no rows but still reports success.
    /// </summary>
    void Del(int id){
        try { using var cn=Db.Conn(); cn.Open();
            var c=new NpgsqlCommand($"DELETE FROM \"{Table}\" WHERE \"{Cols[0]}\"=@id",cn);
            c.Parameters.AddWithValue("id",id); c.ExecuteNonQuery(); Msg="Удалено.";
        } catch(Exception ex){ Msg="Ошибка: "+ex.Message; IsErr=true; }
    }
    /// <summary>
    /// Skipping column 0 lines Vals[i-1] up with form field f{i}. If the row is missing, Vals stays
    /// empty while the form still opens in edit mode. On error, the form is hidden.
    /// </summary>
    void LoadEdit(int id){
        ShowForm=true; EditId=id;
        try { using var cn=Db.Conn(); cn.Open();
            string sel=string.Join(",",Cols.Select(c=>$"\"{c}\""));
            var c=new NpgsqlCommand($"SELECT {sel} FROM \"{Table}\" WHERE \"{Cols[0]}\"=@id",cn);
            c.Parameters.AddWithValue("id",id);
            using var r=c.ExecuteReader(); if(r.Read()) for(int i=1;i<r.FieldCount;i++) Vals.Add(r[i]?.ToString()??"");
        } catch(Exception ex){ Msg="Ошибка: "+ex.Message; IsErr=true; ShowForm=false; }
    }
}
