/*
 * Test support that launches the server program under mono on a free loopback port with one
 * account, and drives plug-in dialogs from tests. ServerFixture starts the process once and waits
 * for its first output line; the "server" collection shares that one instance across test classes,
 * and tests run one at a time. Ui.Run executes an action on an STA thread while a WinForms timer
 * feeds each visible dialog to a queue of answers, then reports the first exception and fails if
 * any answer was not used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObsaDex.Screencast.Api;
using ObsaDex.Screencast.Net.Rest;
using ObsaDex.Snagit.ScreencastOutput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, with one account that also has a ConnectId token.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The server receives the account as one argument in the form
        /// email:password:connectId:token.
        /// </summary>
        public const string Email = "me@example.org", Password = "secret", ConnectId = "cid-1", Token = "tok-1";
        private readonly Process _server;

        public ServerFixture()
        {
            // Port 0 makes the OS assign a free port; the listener is stopped again so the server
            // can bind that port itself.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = Process.Start(new ProcessStartInfo("/usr/bin/mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server.exe") + "\" " + Port + " " + Email + ":" + Password + ":" + ConnectId + ":" + Token)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so the constructor returns only after
            // that output.
            _server.StandardOutput.ReadLine();
        }

        public int Port { get; }
        public string ApiUrl => "http://127.0.0.1:" + Port + "/api/rest.ashx";

        /// <summary>A fresh auth code for the account, as a remembered sign-in holds it.</summary>
        public string AuthCode()
        {
            // Both settings are static, so every later REST call in the process uses this key and
            // this server's URL.
            RestCall.ApiKey = ProgramSettings.ApiKey;
            ObsaDex.Screencast.Net.Rest.ApiUrl.UrlProvider = new SnagitOutputUrlProvider(new Uri(ApiUrl));
            return Helpers.GetAuthCode(new AccountIdentifier(Email, AccountIdentifier.IdentifierType.Email), Password);
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }

    /// <summary>
    /// Test classes marked [Collection("server")] share one ServerFixture, created before the first
    /// of them and disposed after the last.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Runs plug-in code on an STA thread as the host does, and answers each dialog that it opens with
    /// the next answer; an answer returns true when it is done with its dialog.
    /// </summary>
    public static class Ui
    {
        public static void Run(Action action, params Func<Form, bool>[] answers)
        {
            var pending = new Queue<Func<Form, bool>>(answers);
            Exception error = null;
            var thread = new Thread(() =>
            {
                // A WinForms timer ticks only while this thread pumps messages, for example inside
                // a modal ShowDialog called by the action.
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                        try
                        {
                            // An answer stays at the head of the queue until it returns true, so
                            // it may be called again on later ticks for the same form.
                            if (form != null && pending.Count > 0 && pending.Peek()(form))
                            {
                                pending.Dequeue();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the first exception is kept; closing the form lets a modal loop
                            // return so the thread can finish.
                            error = error ?? ex;
                            form.Close();
                        }
                    };
                    timer.Start();
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = error ?? ex;
                    }
                }
            });
            // WinForms dialogs require a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw new Exception("failed: " + error.Message, error);
            }
            // Fails the test if any answer was never used, e.g. two answers given but only one
            // dialog opened.
            Assert.Empty(pending);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested child controls too; Single throws unless exactly one control has
            // that name.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Answers a message box with OK after handing its text to check.</summary>
        public static Func<Form, bool> MessageBox(Action<string> check)
        {
            return form =>
            {
                // The box's text is read from its non-public instance field "msgbox_text" through
                // reflection.
                check((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                form.Close();
                return true;
            };
        }

        /// <summary>Fills the sign-in form and presses its send button.</summary>
        public static void SignIn(Form form, string email, string password, bool remember = false)
        {
            Find<TextBox>(form, "_emailTextbox").Text = email;
            Find<TextBox>(form, "_passwordTextbox").Text = password;
            Find<CheckBox>(form, "_rememberCheck").Checked = remember;
            Find<Button>(form, "_sendButton").PerformClick();
        }
    }
}
