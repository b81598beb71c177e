/*
 * Exercises PrinoTia's registration flow: trial counting, email checks, the newsletter and
 * activation-link calls, the online page and the unlock-key page. A settable Clock drives every
 * time-based answer, and the local endpoint over a per-test folder keeps the stored record across
 * restarts. A Server on a free loopback port plays the registration host with one fixed status and
 * body. Each remote test first talks to that server through a RegistrationManager, then composes
 * the facade again to see what was stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlbeLix.Models;
using CytaLin;
using LordaNia;
using LordaNia.Interface;
using LordaNia.Model;
using PrinoTia.Model.Enums;
using PrinoTia.Model.Providers;
using PrinoTia.Model.Providers.Interfaces;
using PrinoTia.Model.Registration;
using PrinoTia.Model.Registration.Enums;
using PrinoTia.Model.Registration.Local;
using PrinoTia.Model.Registration.Local.Interfaces;
using PrinoTia.Model.Registration.Local.Models;
using PrinoTia.Model.Registration.Remote;
using PrinoTia.Model.Registration.Remote.Enums;
using PrinoTia.Model.Models;
using PrinoTia.ViewModel.Mediator;
using PrinoTia.ViewModel.ViewModels.Default.Pages;
using Xunit;

namespace PrinoTia.Tests
{
    // The facade is static: these tests run one after another.
    public class RegistrationTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "prinotia-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Tests move time by setting the clock's Utc field; the facade and every manager read this
        /// same instance.
        /// </summary>
        private readonly Clock _clock = new Clock();
        private readonly Log _log;
        private readonly AppInformation _app = new AppInformation { AppName = "Test", Title = "Test", CompanyName = "Test", AppId = 7, Version = 2.1 };

        public RegistrationTests()
        {
            _log = new Log(null, "1", target: Path.Combine(_dir, "log.txt"), logSystemInformation: false, logAppInformation: false);
            _app.Features.LiteRegistration = true;
            // Points the facade's remote host at loopback port 1, where these tests start no
            // server.
            PrinoTiaFacade.RemoteRegistrationHost = "http://127.0.0.1:1";
        }

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>The next start of the program: the facade composed over the same folder.</summary>
        private void Start() => PrinoTiaFacade.Compose(_app, CultureInfo.InvariantCulture, _log, PrinoTiaTypeEnum.LiteRegistration, null, new LocalRegistrationEndpoint(_dir), _clock);

        /// <summary>
        /// Each manager talks to the given host with the token "token" but keeps its local record
        /// in the same folder and on the same clock as Start, so what it stores is read on the next
        /// Start.
        /// </summary>
        private RegistrationManager Manager(string host) => new RegistrationManager(
            new RemoteRegistrationService(new RemoteRegistrationEndpoint(host, "token")),
            new LocalRegistrationService(new LocalRegistrationEndpoint(_dir), _clock), new AnyEmail(), new TrialCalculationProvider(_clock), _log);

        [Fact]
        public void TrialCountsWholeDaysFromTheRecordedFirstLaunch()
        {
            Start();
            Assert.Equal(30, PrinoTiaFacade.TrialDaysLeft(30));
            Assert.True(File.Exists(Path.Combine(_dir, ".programData")));

            // Each step sets the clock to that many days and 11 hours after the start time: 15
            // gives 15 left, 30 gives 0 and 31 gives -1, so part days are dropped and the count
            // goes below zero.
            foreach (var (day, left) in new[] { (15, 15), (30, 0), (31, -1) })
            {
                // new Clock().Utc is the fixed start time, not the real time, so the offsets count
                // from the first launch.
                _clock.Utc = new Clock().Utc.AddDays(day).AddHours(11);
                Start();
                Assert.Equal(left, PrinoTiaFacade.TrialDaysLeft(30));
            }

            // A new major version starts its own trial.
            _app.Version = 3.0;
            Start();
            Assert.Equal(30, PrinoTiaFacade.TrialDaysLeft(30));
        }

        [Fact]
        public void TrialIsOverWhenTheRecordCannotBeReadBack()
        {
            // LostRecord reads back nothing and drops every write, so the facade has no first
            // launch to count from.
            PrinoTiaFacade.Compose(_app, CultureInfo.InvariantCulture, _log, PrinoTiaTypeEnum.LiteRegistration, null, new LostRecord(), _clock);
            Assert.Equal(0, PrinoTiaFacade.TrialDaysLeft(30));
        }

        [Theory]
        [InlineData("")]
        [InlineData("no-at.example.com")]
        [InlineData("someone@mailinator.com")]
        [InlineData("someone@mail.invalid")] // format passes; no MX record is found, and offline the lookup fails
        public void EmailValidationRefusesAndFailsClosed(string email)
        {
            Assert.False(new EmailValidationProvider(_log).IsEmailValid(email));
        }

        [Theory]
        [InlineData(200, "{\"meta\":{\"status\":true},\"data\":{\"enabled\":true}}", RegistrationStatus.Registered)]
        [InlineData(200, "{\"meta\":{\"status\":true},\"data\":{\"enabled\":false}}", RegistrationStatus.Unregistered)]
        [InlineData(404, "", RegistrationStatus.Unregistered)]
        [InlineData(500, "", RegistrationStatus.WaitingForActivation)]
        [InlineData(0, "", RegistrationStatus.WaitingForActivation)] // no server listening
        public async Task NewsletterAnswerDecidesTheRegistration(int code, string body, RegistrationStatus expected)
        {
            using (var server = new Server(code, body))
            {
                var manager = Manager(server.Host);
                // The plus sign in the email must reach the server encoded as %2B in the request
                // path.
                var status = await manager.RegisterProgramOnline(_app, CultureInfo.InvariantCulture, CancellationToken.None, new User { Email = "a+b@example.com" });

                Assert.Equal(expected, status);
                Assert.Equal(expected == RegistrationStatus.Registered, manager.GotRegisteredAlready(_app));
                // Code 0 starts no listener, so the call cannot connect and the server counts no
                // requests.
                if (code == 0) Assert.Equal(0, server.Requests);
                else Assert.StartsWith("GET /newslettersubscribers/a%2Bb@example.com/enabled?access_token=", server.LastRequest);
            }

            // Stored locally and read back on the next start.
            Start();
            // After a restart a Registered answer is still seen; other answers leave a manager on
            // the unserved host unregistered.
            if (expected == RegistrationStatus.Registered) Assert.True(await PrinoTiaFacade.StartRegistrationBoolean());
            else Assert.False(Manager(PrinoTiaFacade.RemoteRegistrationHost).GotRegisteredAlready(_app));
        }

        [Theory]
        [InlineData(201, "{\"meta\":{\"status\":true},\"data\":{\"userEmail\":\"c@example.com\"}}", ActivationLinkStatus.Created)]
        [InlineData(403, "{\"meta\":{\"status\":false,\"error\":{\"code\":0,\"customerMessage\":\"x\"}}}", ActivationLinkStatus.InvalidAccessToken)]
        [InlineData(500, "", ActivationLinkStatus.ServerError)]
        [InlineData(502, "", ActivationLinkStatus.ServerError)]
        public async Task ActivationLinkAnswerIsReported(int code, string body, ActivationLinkStatus expected)
        {
            using (var server = new Server(code, body))
            {
                var user = new User { Email = "c@example.com" };
                var response = await Manager(server.Host).SendActivationLink(user, _app, CultureInfo.InvariantCulture, CancellationToken.None);

                Assert.Equal(expected, response.ActivationLinkStatus);
                Assert.StartsWith("POST /registrations", server.LastRequest);
                // The request body carries the user's IxnoTec value as guid.
                Assert.Contains("guid=" + user.IxnoTec, server.LastBody);
            }

            Start();
            // The email is stored locally whatever the server answered, while the app stays
            // unregistered.
            Assert.Equal("c@example.com", PrinoTiaFacade.GetUserEmail());
            Assert.False(Manager(PrinoTiaFacade.RemoteRegistrationHost).GotRegisteredAlready(_app));
        }

        [Fact]
        public async Task OnlinePageSendsTheTypedNames()
        {
            using (var server = new Server(500, ""))
            {
                var mediator = new Mediator();
                var shown = new TaskCompletionSource<object>();
                // The server answers 500; the page reports this by sending ShowFatalErrorView,
                // which completes the task the test waits for.
                mediator.Register("ShowFatalErrorView", shown.SetResult);
                var page = new OnlineRegistrationViewModel(Manager(server.Host), new AnyEmail(), mediator, _log, _app, CultureInfo.InvariantCulture, new NoLanguage())
                    { FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", TermsAccepted = true };

                // The command is not awaited; awaiting shown.Task holds the test until the page
                // has handled the failed answer, by which time LastBody is set.
                page.RequestRegistrationCommand.Execute(null);
                await shown.Task;
                Assert.StartsWith("POST /registrations", server.LastRequest);
                Assert.Contains("user_firstname=Ann&user_lastname=Lee", server.LastBody);
            }
        }

        [Fact]
        public void WrongUnlockKeyIsRefused()
        {
            Start();
            var page = new UnlockKeyViewModel(new UnlockKeyValidationProvider(), new Mediator(), _log, Manager(PrinoTiaFacade.RemoteRegistrationHost), _app, CultureInfo.InvariantCulture, new NoLanguage(), null);

            page.TermsAccepted = true;
            page.UnlockCode = "ZZ";
            // "ZZ" fails validation, so the command stays disabled even with the terms accepted,
            // and the page reports errors.
            Assert.False(page.UnlockCodeCommand.CanExecute(null));
            Assert.True(page.HasErrors);
        }

        private sealed class Clock : IRegistrationTimeProvider
        {
            public DateTime Utc = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            /// <summary>
            /// Now is the same instant as Utc, converted to local time.
            /// </summary>
            public DateTime Now() => Utc.ToLocalTime();
            public DateTime UtcNow() => Utc;
        }

        private sealed class LostRecord : ILocalRegistrationEndpoint
        {
            /// <summary>
            /// Null is read back as if the stored record could not be read.
            /// </summary>
            public LocalRegistrationData Read() => null;
            public void Write(LocalRegistrationData data) { }
        }

        /// <summary>Lets the server's answer decide; the real MX lookup can't pass offline.</summary>
        private sealed class AnyEmail : IEmailValidationProvider
        {
            public bool IsEmailValid(string email) => !string.IsNullOrWhiteSpace(email);
        }

        private sealed class NoLanguage : ILanguage
        {
#pragma warning disable CS0067
            public event LanguageChanged LanguageChanged, InitializationFinished;
#pragma warning restore CS0067
            public List<LanguageMeta> Languages => null;
            public LanguageMeta SelectedLanguage => null;
            public bool IsGermanSelected => false;
            public void Init(string language, string mainProjectName = null) { }
            public void AddDynamicAssembly(Assembly assembly, string languageFileDirectory = null) { }
            public Task<LanguageMeta> SetLanguage(LanguageMeta lang) => null;
            public Task<LanguageMeta> SetLanguage(string lang) => null;
            /// <summary>
            /// Returns the key itself, so pages show keys instead of translated texts.
            /// </summary>
            public string GetTranslation(string assemblyName, string key) => key;
        }

        /// <summary>The registration server in a test: answers every request with one status and body.</summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Host { get; }
            public int Requests;
            public string LastRequest, LastBody;

            public Server(int code, string body)
            {
                // A probe on port 0 finds a port that is free when chosen; the probe is stopped so
                // the listener can bind it.
                var socket = new TcpListener(IPAddress.Loopback, 0);
                socket.Start();
                Host = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port;
                socket.Stop();
                // With code 0 nothing listens on Host, so clients get a refused connection.
                if (code == 0) return;

                _listener.Prefixes.Add(Host + "/");
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        var context = _listener.GetContext();
                        Requests++;
                        // RawUrl keeps the path as sent, percent-encoding included, which the
                        // newsletter test checks.
                        LastRequest = context.Request.HttpMethod + " " + context.Request.RawUrl;
                        LastBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.StatusCode = code;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }
    }
}
