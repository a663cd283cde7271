/// <summary>
/// Link shortening services that LinkShorter can use; the server's balancing data picks one by
/// number, and any other number leaves links unshortened.
/// </summary>
public enum UrlShortener
{
	Bitly = 1,
	Google = 2
}
