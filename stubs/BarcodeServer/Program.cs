// Stand-in for the barcode server (the real one is not part of this code): it checks the user names
// and passwords of appsettings.json, hands out tokens, keeps each session signed in or out, serves
// the excluded sections of appsettings.json, logs each call with its Section, device and version
// headers, and answers errors as {"Message", "ExceptionMessage", "ExceptionType", "StackTrace"}.
// Started with --urls; for an https address it serves a self-signed certificate made at start for
// the host name in the setting CertificateName.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BarcodeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            CreateApp(args).Run();
        }

        public static WebApplication CreateApp(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            string certificateName = builder.Configuration["CertificateName"];
            builder.Services.ConfigureHttpJsonOptions(json => json.SerializerOptions.PropertyNamingPolicy = null);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = CreateCertificate(certificateName)));

            var app = builder.Build();
            var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("BarcodeServer");
            var users = app.Configuration.GetSection("Users").GetChildren().ToDictionary(o => o["UserName"], o => o["Password"]);
            var excludedSections = app.Configuration.GetSection("ExcludedSections").GetChildren()
                .Select(o => new { GroupName = o["GroupName"], SectionName = o["SectionName"] }).ToList();
            var sessions = new ConcurrentDictionary<string, Session>();

            app.Use(async (context, next) =>
            {
                var headers = context.Request.Headers;
                string token = headers.Authorization.ToString().Replace("Bearer ", string.Empty);
                sessions.TryGetValue(token, out Session session);
                context.Items[nameof(Session)] = session;
                logger.LogInformation("{Method} /{Path} user '{User}' section '{Section}' device '{DeviceId}' version '{ClientVersion}'",
                    context.Request.Method, context.Request.Path.Value.TrimStart('/'), session?.UserName, headers["Section"], headers["DeviceId"], headers["ClientVersion"]);
                try
                {
                    await next();
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                    await context.Response.WriteAsJsonAsync(new { Message = "An error has occurred.", ExceptionMessage = e.Message, ExceptionType = e.GetType().FullName, e.StackTrace });
                }
            });

            app.MapPost("/Token", (HttpRequest request) =>
            {
                var form = request.Form;
                if (form["grant_type"] != "password" || !users.TryGetValue(form["username"].ToString(), out string password) || password != form["password"])
                {
                    return Results.BadRequest(new { Message = "The user name or password is incorrect." });
                }

                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                sessions[token] = new Session { UserName = form["username"], IsSignedIn = true };
                return Results.Ok(new { access_token = token, token_type = "bearer" });
            });

            app.MapPost("/Account/SignIn", (HttpContext context) => SetSignedIn(context, true));
            app.MapPost("/Account/SignOut", (HttpContext context) => SetSignedIn(context, false));
            app.MapGet("/Plugins/GetExcludedClientSections", (HttpContext context) =>
                GetSession(context)?.IsSignedIn == true ? Results.Ok(excludedSections) : Denied());

            return app;
        }

        private static Session GetSession(HttpContext context) => (Session)context.Items[nameof(Session)];

        private static IResult Denied() => Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: StatusCodes.Status401Unauthorized);

        private static IResult SetSignedIn(HttpContext context, bool isSignedIn)
        {
            var session = GetSession(context);
            if (session == null)
            {
                return Denied();
            }

            session.IsSignedIn = isSignedIn;
            return Results.Ok();
        }

        private static X509Certificate2 CreateCertificate(string name)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var subjectAlternativeName = new SubjectAlternativeNameBuilder();
            subjectAlternativeName.AddDnsName(name);
            request.CertificateExtensions.Add(subjectAlternativeName.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        private class Session
        {
            public string UserName { get; set; }

            public bool IsSignedIn { get; set; }
        }
    }
}
