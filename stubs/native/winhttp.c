/*
 * Stand-in for the Windows HTTP service (winhttp.dll) as ElriBex.Proself.Util.AutoProxy.WinHTTP calls it:
 * WinHttpOpen, WinHttpGetProxyForUrl, WinHttpCloseHandle. Mono loads it as libwinhttp.so.
 * WinHttpGetProxyForUrl fetches the PAC script from lpszAutoConfigUrl (file:// or http:// on this machine) and
 * evaluates FindProxyForURL with Debian's libpacparser for the destination URL. The PROXY entries of the answer
 * come back as "host:port;host:port" (UTF-16, malloc'd: Mono frees it). FALSE for DIRECT, for no script and for
 * auto-detection (there is no DHCP/DNS discovery here).
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <netdb.h>
#include <sys/socket.h>
#include <glib.h>
#include <pacparser.h>

#define WINHTTP_AUTOPROXY_CONFIG_URL 2
#define WINHTTP_ACCESS_TYPE_NAMED_PROXY 3
#define ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT 12167
#define ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT 12166

typedef struct {
	unsigned int dwFlags;
	unsigned int dwAutoDetectFlags;
	const gunichar2 *lpszAutoConfigUrl;
	void *lpvReserved;
	unsigned int dwReserved;
	int fAutoLogonIfChallenged;
} WINHTTP_AUTOPROXY_OPTIONS;

typedef struct {
	unsigned int dwAccessType;
	gunichar2 *lpszProxy;
	gunichar2 *lpszProxyBypass;
} WINHTTP_PROXY_INFO;

typedef struct {
	int open;
} session;

void *WinHttpOpen(const gunichar2 *agent, int access_type, void *proxy, void *bypass, int flags)
{
	session *s = malloc(sizeof(session));
	if (s)
		s->open = 1;
	return s;
}

int WinHttpCloseHandle(void *handle)
{
	free(handle);
	return 1;
}

/* The host part of scheme://[user@]host[:port]/... */
static gchar *url_host(const char *url)
{
	const char *p = strstr(url, "://");
	const char *end;
	const char *at;

	p = p ? p + 3 : url;
	end = p + strcspn(p, "/?#");
	at = memchr(p, '@', end - p);
	if (at)
		p = at + 1;
	if (*p == '[') {
		const char *close = memchr(p, ']', end - p);
		if (close)
			return g_strndup(p + 1, close - p - 1);
	}
	return g_strndup(p, strcspn(p, ":/?#"));
}

/* The body of an HTTP/1.0 GET of url, when it answers 200. */
static gchar *http_get(const char *url)
{
	const char *p = url + strlen("http://");
	gchar *hostport = g_strndup(p, strcspn(p, "/?#"));
	const char *path = p + strlen(hostport);
	gchar *host = url_host(url);
	const char *colon = strrchr(hostport, ':');
	const char *port = colon && !strchr(colon, ']') ? colon + 1 : "80";
	struct addrinfo hints = { 0 }, *ai = NULL, *a;
	GString *reply = g_string_new(NULL);
	gchar *body = NULL;
	int fd = -1;

	hints.ai_socktype = SOCK_STREAM;
	if (getaddrinfo(host, port, &hints, &ai) == 0) {
		for (a = ai; a; a = a->ai_next) {
			fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
			if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) == 0)
				break;
			if (fd >= 0)
				close(fd);
			fd = -1;
		}
		freeaddrinfo(ai);
	}
	if (fd >= 0) {
		gchar *req = g_strdup_printf("GET %s HTTP/1.0\r\nHost: %s\r\nConnection: close\r\n\r\n",
		                             *path ? path : "/", hostport);
		char buf[4096];
		ssize_t n;
		if (write(fd, req, strlen(req)) == (ssize_t) strlen(req)) {
			while ((n = read(fd, buf, sizeof buf)) > 0)
				g_string_append_len(reply, buf, n);
		}
		g_free(req);
		close(fd);
		{
			char *sep = strstr(reply->str, "\r\n\r\n");
			char *sp = strchr(reply->str, ' ');
			if (sep && sp && sp < sep && strncmp(sp + 1, "200", 3) == 0)
				body = g_strdup(sep + 4);
		}
	}
	g_string_free(reply, TRUE);
	g_free(host);
	g_free(hostport);
	return body;
}

static gchar *fetch_script(const char *url)
{
	gchar *text = NULL;

	if (g_ascii_strncasecmp(url, "file://", 7) == 0) {
		gchar *path = g_filename_from_uri(url, NULL, NULL);
		if (path && !g_file_get_contents(path, &text, NULL, NULL))
			text = NULL;
		g_free(path);
	} else if (g_ascii_strncasecmp(url, "http://", 7) == 0) {
		text = http_get(url);
	}
	return text;
}

/* "PROXY a:8080; DIRECT; PROXY b:8080" -> "a:8080;b:8080", or NULL without a PROXY entry. */
static gchar *proxy_list(const char *answer)
{
	gchar **entries = g_strsplit(answer, ";", -1);
	GString *list = g_string_new(NULL);
	int i;

	for (i = 0; entries[i]; i++) {
		gchar *e = g_strstrip(entries[i]);
		if (g_ascii_strncasecmp(e, "PROXY", 5) == 0 && g_ascii_isspace(e[5])) {
			if (list->len)
				g_string_append_c(list, ';');
			g_string_append(list, g_strstrip(e + 5));
		}
	}
	g_strfreev(entries);
	if (list->len == 0) {
		g_string_free(list, TRUE);
		return NULL;
	}
	return g_string_free(list, FALSE);
}

int WinHttpGetProxyForUrl(void *handle, const gunichar2 *url16, WINHTTP_AUTOPROXY_OPTIONS *options,
                          WINHTTP_PROXY_INFO *info)
{
	gchar *url, *pac_url, *script, *host, *proxies = NULL;
	int ok = 0;

	if (handle == NULL || url16 == NULL || options == NULL || info == NULL ||
	    !(options->dwFlags & WINHTTP_AUTOPROXY_CONFIG_URL) || options->lpszAutoConfigUrl == NULL) {
		errno = ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT;
		return 0;
	}
	url = g_utf16_to_utf8(url16, -1, NULL, NULL, NULL);
	pac_url = g_utf16_to_utf8(options->lpszAutoConfigUrl, -1, NULL, NULL, NULL);
	script = pac_url ? fetch_script(pac_url) : NULL;
	if (url == NULL || script == NULL) {
		errno = ERROR_WINHTTP_UNABLE_TO_DOWNLOAD_SCRIPT;
	} else {
		static GMutex engine; /* libpacparser keeps one engine per process */
		char *answer = NULL;
		host = url_host(url);
		g_mutex_lock(&engine);
		if (pacparser_init() && pacparser_parse_pac_string(script))
			answer = pacparser_find_proxy(url, host);
		if (answer)
			proxies = proxy_list(answer);
		errno = answer ? 0 : ERROR_WINHTTP_BAD_AUTO_PROXY_SCRIPT;
		pacparser_cleanup();
		g_mutex_unlock(&engine);
		g_free(host);
	}
	if (proxies) {
		/* g_malloc is malloc (GLib >= 2.46), so Mono's free of the marshalled string matches. */
		info->dwAccessType = WINHTTP_ACCESS_TYPE_NAMED_PROXY;
		info->lpszProxy = g_utf8_to_utf16(proxies, -1, NULL, NULL, NULL);
		info->lpszProxyBypass = NULL;
		ok = 1;
	}
	g_free(proxies);
	g_free(script);
	g_free(pac_url);
	g_free(url);
	return ok;
}
