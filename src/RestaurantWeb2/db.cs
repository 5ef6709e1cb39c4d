/*
 * Each call returns a new, unopened connection to a local PostgreSQL database, which callers open
 * and dispose.
 */
using Npgsql;

public static class Db {
    private const string CS = "Host=localhost;Port=5434;Database=mitevan;Username=postgres;Password=<password>";
    public static NpgsqlConnection Conn() => new NpgsqlConnection(CS);
}
