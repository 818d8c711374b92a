// Stand-in for the dotless LESS compiler: the compile is handed to the npm package "less"
// (lessc run by node), whose path the appSetting "lessc" gives relative to the site.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Web;
using dotless.Core.configuration;

namespace dotless.Core
{
    public interface ILessEngine
    {
        string TransformToCss(string source, string fileName);
    }

    public class EngineFactory
    {
        private readonly DotlessConfiguration _configuration;

        public EngineFactory(DotlessConfiguration configuration)
        {
            _configuration = configuration;
        }

        public ILessEngine GetEngine()
        {
            return new LessEngine(_configuration);
        }

        private class LessEngine : ILessEngine
        {
            private readonly DotlessConfiguration _configuration;

            public LessEngine(DotlessConfiguration configuration)
            {
                _configuration = configuration;
            }

            /// <summary>
            /// fileName is ignored; dotless uses it to resolve relative imports and to name the
            /// file in errors, while here lessc reads only the source from standard input.
            /// </summary>
            public string TransformToCss(string source, string fileName)
            {
                var lessc = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath ?? ".", ConfigurationManager.AppSettings["lessc"] ?? "../stubs/node_modules/less/bin/lessc"));
                var start = new ProcessStartInfo("node", string.Format("\"{0}\" {1} -", lessc, _configuration.MinifyOutput ? "--compress" : ""))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(start))
                {
                    process.StandardInput.Write(source);
                    process.StandardInput.Close();
                    var error = process.StandardError.ReadToEndAsync();
                    var css = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0) throw new InvalidOperationException("less: " + error.Result);
                    return css;
                }
            }
        }
    }
}

namespace dotless.Core.configuration
{
    public class DotlessConfiguration
    {
        public static DotlessConfiguration GetDefault()
        {
            return new DotlessConfiguration { CacheEnabled = true, Web = true };
        }

        public bool MapPathsToWeb { get; set; }
        public bool CacheEnabled { get; set; }
        public bool DisableUrlRewriting { get; set; }
        public bool Web { get; set; }
        public bool MinifyOutput { get; set; }
        public Type LessSource { get; set; }
    }
}

namespace dotless.Core.Input
{
    /// <summary>Reads imported LESS files through the web host's virtual paths.</summary>
    public class VirtualFileReader
    {
    }
}
