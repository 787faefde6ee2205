/*
 * Maps route prefixes to module home URLs, so a breadcrumb can link any page to the home of the
 * module it sits under. Register stores normalized prefixes in one static, case-insensitive
 * dictionary. Resolve reduces a URL to its path and returns the home of the longest matching
 * prefix. If nothing matches, it falls back to the home registered for "/" and then to "/" itself.
 * Both methods lock the dictionary because it is shared by every caller.
 */
using System;
using System.Collections.Generic;

namespace Oblalix.Web.UI;

public static class BreadcrumbHome
{
    public const string SiteRoot = "/";

    private static readonly Dictionary<string, string> ModuleHomes = new(StringComparer.OrdinalIgnoreCase);

    public static void Register(string routePrefix, string homeUrl)
    {
        // Blank input is ignored silently. Registering the same prefix again replaces its earlier
        // home.
        if (string.IsNullOrWhiteSpace(routePrefix) || string.IsNullOrWhiteSpace(homeUrl))
        {
            return;
        }

        lock (ModuleHomes)
        {
            ModuleHomes[NormalizePrefix(routePrefix)] = homeUrl.Trim();
        }
    }

    public static string Resolve(string currentUrl)
    {
        var path = ToPath(currentUrl);

        lock (ModuleHomes)
        {
            string? matchedHome = null;
            var matchedLength = -1;
            foreach (var (prefix, home) in ModuleHomes)
            {
                // A root entry would match every path, so it is kept out of the search and used
                // only as the fallback.
                if (prefix == SiteRoot)
                {
                    continue;
                }

                // A prefix matches only on whole segments. "/sales" matches "/sales" and
                // "/sales/x" but not "/salesreport". If "/sales" and "/sales/orders" are both
                // registered, "/sales/orders/1" takes the longer one.
                if ((path.Equals(prefix, StringComparison.OrdinalIgnoreCase)
                     || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase))
                    && prefix.Length > matchedLength)
                {
                    matchedHome = home;
                    matchedLength = prefix.Length;
                }
            }

            if (matchedHome != null)
            {
                return matchedHome;
            }

            return ModuleHomes.TryGetValue(SiteRoot, out var siteRootHome) ? siteRootHome : SiteRoot;
        }
    }

    private static string NormalizePrefix(string routePrefix)
    {
        var prefix = routePrefix.Trim();
        if (prefix.Length == 0)
        {
            return SiteRoot;
        }

        // Every prefix gets exactly one leading slash and no trailing slash. For example, " admin/
        // " becomes "/admin", and "/" becomes "/".
        prefix = SiteRoot + prefix.Trim('/');
        return prefix.Length == 0 ? SiteRoot : prefix;
    }

    private static string ToPath(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return SiteRoot;
        }

        var value = url.Trim();
        // An absolute URL is reduced to its path. A relative one is kept as given.
        if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            value = uri.AbsolutePath;
        }

        // The query and fragment are cut off, so "/a?b=1#c" becomes "/a".
        var cut = value.IndexOfAny(['?', '#']);
        if (cut >= 0)
        {
            value = value[..cut];
        }

        return string.IsNullOrWhiteSpace(value) ? SiteRoot : value;
    }
}
