// Stand-in for DevDefined.OAuth, which no registry here serves.
namespace DevDefined.OAuth.Framework
{
    /// <summary>An OAuth token and its secret.</summary>
    public interface IToken
    {
        string Token { get; set; }
        string TokenSecret { get; set; }
    }

    public class TokenBase : IToken
    {
        public string Token { get; set; }
        public string TokenSecret { get; set; }

        public override string ToString() => Token;
    }
}

namespace DevDefined.OAuth.Consumer
{
    using DevDefined.OAuth.Framework;

    /// <summary>A consumer's OAuth session: keeps the access token the site's sign-in gave.</summary>
    public class OAuthSession
    {
        public IToken AccessToken { get; set; }
    }
}
