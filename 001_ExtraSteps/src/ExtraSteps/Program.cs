/*
 * Parses name=value arguments and, only when ExtraStepsState is "install", removes the listed
 * older releases, exiting with 1 if that removal fails and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SnagitBA;

namespace ExtraSteps
{
    class Program
    {
        static int Main(string[] args)
        {
            var argMap = new Dictionary<string, string>();
            args.ToList().ForEach(a =>
                {
                    string[] arg = a.Split('=');
                    // An argument that splits into other than two parts, such as "a=b=c" or
                    // "flag", is ignored.
                    if (arg.Count() == 2)
                    {
                        argMap.Add(arg[0], arg[1]);
                    }
                }
            );

            if (argMap.ContainsKey(Constants.ExtraStepsState) && argMap[Constants.ExtraStepsState] == Constants.ExtraStepsInstallState &&
                !PreviousSnagitDetection.DetectAndUninstallPreviousVersions())
            {
                return 1;
            }
            return 0;
        }
    }
}
