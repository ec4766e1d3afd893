// Stand-in for Microsoft.AspNet.Identity.Core: the synchronous user manager calls that the web app makes, with
// passwords hashed by PBKDF2 (Rfc2898DeriveBytes), and the reading of the user's id from the signed-in identity.
namespace Microsoft.AspNet.Identity
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using Microsoft.AspNet.Identity.EntityFramework;

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class IdentityResult
    {
        public IdentityResult(params string[] errors)
        {
            Errors = errors;
            Succeeded = errors.Length == 0;
        }

        public bool Succeeded { get; private set; }
        public IEnumerable<string> Errors { get; private set; }
    }

    public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class
    {
        TUser FindById(TKey userId);
        TUser FindByName(string userName);
        void Create(TUser user);
    }

    public class UserManager<TUser, TKey> : IDisposable where TUser : IdentityUser<TKey>
    {
        private const int SaltSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 1000;
        private readonly IUserStore<TUser, TKey> _store;

        public UserManager(IUserStore<TUser, TKey> store)
        {
            _store = store;
        }

        public TUser FindById(TKey userId)
        {
            return _store.FindById(userId);
        }

        public TUser Find(string userName, string password)
        {
            TUser user = _store.FindByName(userName);
            return user != null && password != null && VerifyPassword(user.PasswordHash, password) ? user : null;
        }

        public IdentityResult Create(TUser user, string password)
        {
            if (string.IsNullOrWhiteSpace(user.UserName))
            {
                return new IdentityResult("Name cannot be null or empty.");
            }
            // Only an empty password is refused here, whereas the public UserManager by default
            // checks passwords with a minimum-length validator of six characters.
            if (string.IsNullOrEmpty(password))
            {
                return new IdentityResult("Password cannot be null or empty.");
            }
            if (_store.FindByName(user.UserName) != null)
            {
                return new IdentityResult(string.Format(CultureInfo.CurrentCulture, "Name {0} is already taken.", user.UserName));
            }
            user.PasswordHash = HashPassword(password);
            _store.Create(user);
            return new IdentityResult();
        }

        public ClaimsIdentity CreateIdentity(TUser user, string authenticationType)
        {
            return new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, Convert.ToString(user.Id, CultureInfo.InvariantCulture)),
                new Claim(ClaimTypes.Name, user.UserName)
            }, authenticationType);
        }

        // salt then key, base64
        private static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                // The stored layout is the salt's 16 bytes then the key's 32. Identity's own
                // PasswordHasher puts a zero format byte ahead of the salt, so hashes from the two
                // layouts don't match each other.
                return Convert.ToBase64String(pbkdf2.Salt.Concat(pbkdf2.GetBytes(KeySize)).ToArray());
            }
        }

        private static bool VerifyPassword(string hashedPassword, string password)
        {
            byte[] stored = Convert.FromBase64String(hashedPassword);
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, stored.Take(SaltSize).ToArray(), Iterations))
            {
                return pbkdf2.GetBytes(KeySize).SequenceEqual(stored.Skip(SaltSize));
            }
        }

        public void Dispose()
        {
            _store.Dispose();
        }
    }

    public static class IdentityExtensions
    {
        public static T GetUserId<T>(this IIdentity identity) where T : IConvertible
        {
            Claim id = (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier);
            return id == null ? default(T) : (T)Convert.ChangeType(id.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
