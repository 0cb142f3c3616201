/*
 * Handles installer-style command-line runs of the WPF application. When startup receives
 * arguments, it resolves the install root from the CVSCAM_ROOT environment variable or a fixed
 * default and builds five program paths under Binaries. On /install or /uninstall it adds or
 * removes the filter and U3V drivers through LanviNo.SolmetorDriverManager and inbound firewall
 * rules through netsh. Any arguments end the process with exit code 0 after that work; with no
 * arguments, startup returns and the application starts normally. The firewall helpers check for
 * an existing rule by name before adding or deleting one.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace welnoRel
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each driver and firewall step runs in its own try with an empty catch, so a failed
        /// filter driver install still lets the U3V driver and firewall steps run; the outer catch
        /// keeps startup exceptions from escaping.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            try
            {
                // Only the first argument is inspected; an unrecognized one such as /help performs
                // no action but still reaches Environment.Exit(0).
                if (e.Args != null && e.Args.Length > 0)
                {
                    string cvscamroot = string.Empty;
                    try
                    {
                        cvscamroot = Environment.GetEnvironmentVariable("CVSCAM_ROOT");
                    }
                    catch(Exception)
                    {

                    }
                    finally
                    {
                        // Default path if CVSCAM_ROOT is not set
                        if (string.IsNullOrWhiteSpace(cvscamroot))
                        {
                            cvscamroot = @"C:\Program Files\EVNEDOR\solmetorCam";
                        }
                    }

                    // These paths are used only by /install for the firewall rules; /uninstall
                    // removes rules by name alone.
                    string camguideexePath = cvscamroot + @"\Binaries\CamGuide.exe";
                    string camviewerexePath = cvscamroot + @"\Binaries\meltaNix.exe";
                    string evraRexPath = cvscamroot + @"\Binaries\evraRex.exe";
                    string welnoRelPath = cvscamroot + @"\Binaries\welnoRel.exe";
                    string talviZoPath = cvscamroot + @"\Binaries\talviZo.exe";

                    if (e.Args[0] == "/install")
                    {
                        // The using block disposes the manager once the driver and firewall steps
                        // finish, since their exceptions are caught inside.
                        using (LanviNo.SolmetorDriverManager manager = new LanviNo.SolmetorDriverManager())
                        {
                            try
                            {
                                // Installing only when the driver is absent lets /install run
                                // again without reinstalling a driver that is already present.
                                if (!manager.IsFilterDriverInstalled())
                                {
                                    manager.InstallFilterDriver();
                                }
                            }
                            catch(Exception ex) { }
                            try
                            {
                                if (!manager.IsU3VDriverInstalled())
                                {
                                    manager.InstallU3VDriver();
                                }
                            }
                            catch (Exception ex) { }
                            try
                            {
                                // All five rules share one try, so if one AddAllowedApp call
                                // throws, the rules after it in this list are skipped.
                                AddAllowedApp("SolmetorCam SDK CamGuide", camguideexePath);
                                AddAllowedApp("SolmetorCam SDK meltaNix", camviewerexePath);
                                AddAllowedApp("SolmetorCam SDK evraRex", evraRexPath);
                                AddAllowedApp("SolmetorCam SDK welnoRel", welnoRelPath);
                                AddAllowedApp("SolmetorCam SDK talviZo", talviZoPath);
                            }
                            catch (Exception ex) { }
                        }
                    }
                    else if (e.Args[0] == "/uninstall")
                    {
                        using (LanviNo.SolmetorDriverManager manager = new LanviNo.SolmetorDriverManager())
                        {
                            try
                            {
                                // Removal is attempted only for a driver the manager reports as
                                // installed.
                                if (manager.IsFilterDriverInstalled())
                                {
                                    manager.RemoveFilterDriver();
                                }
                            }
                            catch (Exception ex) { }
                            try
                            {
                                if (manager.IsU3VDriverInstalled())
                                {
                                    manager.RemoveU3VDriver();
                                }
                            }
                            catch (Exception ex) { }
                            try
                            {
                                // As with install, a throw from one RemoveAllowedApp call skips
                                // the rules listed after it.
                                RemoveAllowedApp("SolmetorCam SDK CamGuide");
                                RemoveAllowedApp("SolmetorCam SDK meltaNix");
                                RemoveAllowedApp("SolmetorCam SDK evraRex");
                                RemoveAllowedApp("SolmetorCam SDK welnoRel");
                                RemoveAllowedApp("SolmetorCam SDK talviZo");
                            }
                            catch (Exception ex) { }
                        }
                    }
                    // Ensure application exits after processing arguments
                    Environment.Exit(0);
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Removes every double quote so a value cannot end the quoted name or program argument
        /// early; for example, a"b becomes ab, and null is returned unchanged.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? value : value.Replace("\"", string.Empty);
        }
        
        /// <summary>
        /// Runs netsh to list rules with the given name and reports whether the output contains
        /// that name; the output is read to the end before WaitForExit so the process cannot stall
        /// on a full output pipe.
        /// </summary>
        internal bool CheckAllowedApp(string name)
        {
            Console.WriteLine("CheckAllowedApp " + name);
            try
            {
                using (Process p = Process.Start(new ProcessStartInfo
                {
                    FileName = "netsh",
                    Arguments = $"advfirewall firewall show rule name=\"{StripQuotes(name)}\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }))
                {
                    string stdout = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();

                    // The match is a plain substring test on the whole netsh output.
                    if (!string.IsNullOrWhiteSpace(stdout) && stdout.Contains(name))
                    {
                        // Rule with this name exists
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal void AddAllowedApp(string name, string filePath)
        {
            try
            {
                
                // Checking first keeps repeated /install runs from adding a second rule under the
                // same name.
                if (this.CheckAllowedApp(name))
                {
                    return; // Application already allowed
                }

                var psi = new ProcessStartInfo();
                psi.FileName = "netsh";
                // The rule allows inbound traffic for the program path on the private and public
                // profiles; the name and path are wrapped in quotes after StripQuotes removes any
                // quotes inside them.
                psi.Arguments = $"advfirewall firewall add rule name=\"{StripQuotes(name)}\" dir=in action=allow program=\"{StripQuotes(filePath)}\" enable=yes profile=private,public";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.CreateNoWindow = true;
                psi.Verb = "runas";

                using (Process p = Process.Start(psi))
                {
                    // Waiting for netsh to finish makes the five calls from Application_Startup
                    // run one after another.
                    p.WaitForExit();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        internal void RemoveAllowedApp(string name)
        {
            try
            {
                // Skipping when no rule is found avoids running a delete for a name that has no
                // rule.
                if (!CheckAllowedApp(name))
                {
                    return; // Application isn't allowed
                }

                // netsh deletes every rule that matches the name, so duplicates under one name are
                // removed together.
                using (Process p = Process.Start(new ProcessStartInfo
                {
                    FileName = "netsh",
                    Arguments = $"advfirewall firewall delete rule name=\"{StripQuotes(name)}\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    Verb = "runas"
                }))
                {
                    p.WaitForExit();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
