/*
 * Manages user accounts in the SQLite users table and two keys of the settings table, and holds
 * the logged-in user for the process through one shared instance. Every public call opens and
 * disposes its own connection through Database.Open. Login checks the salted hash, records the
 * remember choice and the last user, and sets LoginUser, which HasPermission and AddUser read
 * later. Insert, Login and UpdateUser all go through the same Hash and NewSalt helpers, so stored
 * hashes stay comparable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.Sqlite;
using PellaRa.BridaRa.Models;

namespace PellaRa.BridaRa.Services
{
    // Users, login and permissions. Passwords are kept as salted PBKDF2 (HMAC-SHA1) hashes; a user who ticks "record password"
    // also has the password kept (remembered_pwd) so that the login box can be filled with it.
    public class UserManager
    {
        public const string DefaultAdminName = "admin";
        public const string DefaultAdminPassword = "123456";
        /// <summary>
        /// PBKDF2 iteration count; changing it stops every stored hash from matching.
        /// </summary>
        private const int Iterations = 20000;

        /// <summary>
        /// The private constructor leaves this as the only instance, so LoginUser is shared across
        /// the process.
        /// </summary>
        public static UserManager Instance { get; } = new UserManager();

        private UserManager()
        {
        }

        public AppUser LoginUser { get; private set; }

        public AppUser LastUser
        {
            get
            {
                using (var conn = Database.Open())
                {
                    var id = conn.Scalar("SELECT value FROM settings WHERE key = 'last_user'") as string;
                    // With no last_user setting the result is null; otherwise the stored text is
                    // parsed as the user id.
                    return id == null ? null : Select(conn, "WHERE id = $id", ("$id", int.Parse(id))).FirstOrDefault();
                }
            }
        }

        // filter: null for all users, or a user name.
        public IEnumerable<AppUser> QueryUser(object filter)
        {
            using (var conn = Database.Open())
            {
                // Select returns a List filled before the connection closes, so the result stays
                // usable after the call.
                return filter == null ? Select(conn, "ORDER BY id") : Select(conn, "WHERE user_name = $n", ("$n", filter.ToString()));
            }
        }

        public LoginResult Login(string account, string password, bool remember)
        {
            using (var conn = Database.Open())
            {
                // Looked up by exact user name; Salt and Hash are the base64 strings written by
                // Insert.
                var row = conn.Query("SELECT id, pwd_salt, pwd_hash, is_disabled FROM users WHERE user_name = $n",
                    r => new { Id = r.GetInt32(0), Salt = r.GetString(1), Hash = r.GetString(2), Disabled = r.GetInt32(3) != 0 },
                    ("$n", account)).FirstOrDefault();
                if (row == null)
                {
                    return LoginResult.UserNotExist;
                }
                // The password is checked before the disabled flag, so a disabled account is
                // reported only after the correct password is given.
                if (Hash(password, Convert.FromBase64String(row.Salt)) != row.Hash)
                {
                    return LoginResult.PasswordError;
                }
                if (row.Disabled)
                {
                    return LoginResult.UserDisabled;
                }
                // Without remember, remembered_pwd is cleared to NULL.
                conn.Execute("UPDATE users SET is_remembered = $r, remembered_pwd = $p WHERE id = $id",
                    ("$r", remember ? 1 : 0), ("$p", remember ? password : null), ("$id", row.Id));
                SetSetting(conn, "last_user", row.Id.ToString());
                // Re-read after the update so the user carries the new remember fields; PassWord
                // is then replaced with the typed password, because Select fills it from
                // remembered_pwd.
                var user = Select(conn, "WHERE id = $id", ("$id", row.Id)).First();
                user.PassWord = password;
                LoginUser = user;
                return LoginResult.Success;
            }
        }

        public void Logout()
        {
            // Only the in-memory user is cleared; last_user stays, so LastUser still returns this
            // account.
            LoginUser = null;
        }

        public bool IsExistUserName(string name)
        {
            using (var conn = Database.Open())
            {
                return Convert.ToInt64(conn.Scalar("SELECT COUNT(*) FROM users WHERE user_name = $n", ("$n", name))) > 0;
            }
        }

        // A user added without a type becomes an Admin when a Stator adds it (the Stator sets up the administrator),
        // otherwise an Operator.
        public void AddUser(AppUser user)
        {
            if (user.UserType == (int)UserType.None)
            {
                // Example: with nobody logged in, or an Admin logged in, a typeless user becomes
                // an Operator.
                user.UserType = (int)(LoginUser?.UserType == (int)UserType.Stator ? UserType.Admin : UserType.Operator);
            }
            using (var conn = Database.Open())
            {
                Insert(conn, user);
                // last_insert_rowid is per connection, so it must run on the same connection as
                // Insert.
                user.Id = Convert.ToInt32(conn.Scalar("SELECT last_insert_rowid()"));
            }
        }

        // Saves type, permissions and state; a PassWord that differs from the stored one becomes the new password.
        public void UpdateUser(AppUser user)
        {
            using (var conn = Database.Open())
            {
                conn.Execute("UPDATE users SET user_name = $n, permission = $perm, user_type = $t, is_disabled = $d WHERE id = $id",
                    ("$n", user.UserName), ("$perm", user.Permission), ("$t", user.UserType), ("$d", user.IsDisabled ? 1 : 0), ("$id", user.Id));
                // An empty PassWord leaves the stored password untouched.
                if (!string.IsNullOrEmpty(user.PassWord))
                {
                    var salt = conn.Scalar("SELECT pwd_salt FROM users WHERE id = $id", ("$id", user.Id)) as string;
                    var hash = conn.Scalar("SELECT pwd_hash FROM users WHERE id = $id", ("$id", user.Id)) as string;
                    // A password that hashes to the stored value counts as unchanged and is
                    // skipped, as is a row without a salt.
                    if (salt != null && Hash(user.PassWord, Convert.FromBase64String(salt)) != hash)
                    {
                        var newSalt = NewSalt();
                        // The new hash gets a fresh salt; the CASE without ELSE keeps the password
                        // remembered only for users with is_remembered set, and NULL for the rest.
                        conn.Execute("UPDATE users SET pwd_salt = $s, pwd_hash = $h, remembered_pwd = CASE WHEN is_remembered = 1 THEN $p END WHERE id = $id",
                            ("$s", Convert.ToBase64String(newSalt)), ("$h", Hash(user.PassWord, newSalt)), ("$p", user.PassWord), ("$id", user.Id));
                    }
                }
            }
        }

        public void DeleteUser(int id)
        {
            using (var conn = Database.Open())
            {
                // An id with no row deletes nothing and raises no error.
                conn.Execute("DELETE FROM users WHERE id = $id", ("$id", id));
            }
        }

        // Admins and Stators hold every permission; other users the flags stored with them.
        public bool HasPermission(PermissionItems item)
        {
            var user = LoginUser;
            if (user == null)
            {
                return false;
            }
            // Admin and Stator return before the permission text is read.
            if (user.UserType == (int)UserType.Admin || user.UserType == (int)UserType.Stator)
            {
                return true;
            }
            // Permission is stored as enum text such as "PermissionExport, 导出结果数据"; Enum.TryParse
            // reads comma-separated flags, and text it cannot parse grants nothing.
            return Enum.TryParse(user.Permission, out PermissionItems perms) && perms.HasFlag(item);
        }

        // Minutes without input before the user is logged out; 0 = never.
        public int LogoutTime()
        {
            using (var conn = Database.Open())
            {
                // A missing or non-integer value reads as 0.
                return int.TryParse(conn.Scalar("SELECT value FROM settings WHERE key = 'logout_time'") as string, out var m) ? m : 0;
            }
        }

        public void SetLogoutTime(string value)
        {
            using (var conn = Database.Open())
            {
                // int.Parse throws on non-integer input; otherwise the number is stored in normal
                // form, so "015" is kept as "15".
                SetSetting(conn, "logout_time", int.Parse(value).ToString());
            }
        }

        internal static void SeedAdministrator(SqliteConnection conn)
        {
            // Runs only when the users table is empty, so the default admin appears at most once
            // per empty table.
            if (Convert.ToInt64(conn.Scalar("SELECT COUNT(*) FROM users")) == 0)
            {
                // As an Admin, the seeded user passes HasPermission by type, whatever flags are
                // stored.
                Insert(conn, new AppUser
                {
                    UserName = DefaultAdminName,
                    PassWord = DefaultAdminPassword,
                    UserType = (int)UserType.Admin,
                    Permission = (PermissionItems.PermissionExport | PermissionItems.导出结果数据).ToString()
                });
            }
        }

        private static void Insert(SqliteConnection conn, AppUser user)
        {
            // Each insert draws its own salt; a null Permission is stored as the D00 flag text.
            var salt = NewSalt();
            conn.Execute("INSERT INTO users (user_name, pwd_salt, pwd_hash, permission, user_type, is_disabled) VALUES ($n, $s, $h, $perm, $t, $d)",
                ("$n", user.UserName), ("$s", Convert.ToBase64String(salt)), ("$h", Hash(user.PassWord, salt)),
                ("$perm", user.Permission ?? PermissionItems.D00.ToString()), ("$t", user.UserType), ("$d", user.IsDisabled ? 1 : 0));
        }

        private static List<AppUser> Select(SqliteConnection conn, string where, params (string, object)[] args)
        {
            // The where text is appended as is after the base query, so callers pass whole clauses
            // such as "WHERE id = $id" or "ORDER BY id", with values in args.
            return conn.Query("SELECT id, user_name, remembered_pwd, permission, user_type, is_disabled, is_remembered FROM users " + where, r => new AppUser
            {
                Id = r.GetInt32(0),
                UserName = r.GetString(1),
                PassWord = r.IsDBNull(2) ? null : r.GetString(2),
                Permission = r.GetString(3),
                UserType = r.GetInt32(4),
                IsDisabled = r.GetInt32(5) != 0,
                IsRemembered = r.GetInt32(6) != 0
            }, args);
        }

        private static void SetSetting(SqliteConnection conn, string key, string value)
        {
            // INSERT OR REPLACE writes the value whether or not the key exists, replacing the
            // earlier row when the key hits a unique constraint.
            conn.Execute("INSERT OR REPLACE INTO settings (key, value) VALUES ($k, $v)", ("$k", key), ("$v", value));
        }

        private static byte[] NewSalt()
        {
            // Each salt is 16 bytes from the platform's cryptographic random generator.
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            return salt;
        }

        private static string Hash(string password, byte[] salt)
        {
            // A null password is hashed as empty; the 32 derived bytes are returned as base64, the
            // form kept in pwd_hash.
            using (var kdf = new Rfc2898DeriveBytes(password ?? "", salt, Iterations))
            {
                return Convert.ToBase64String(kdf.GetBytes(32));
            }
        }
    }
}
