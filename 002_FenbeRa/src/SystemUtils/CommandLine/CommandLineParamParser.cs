using System;
using System.Collections.Generic;
using System.Linq;

namespace FenbeRa.SystemUtils.CommandLine;
/// <summary>
/// Fills properties marked with CLParam from parsed command-line arguments by reflection.
/// </summary>
public static class CommandLineParamParser
{
    // | parameter | Target
    // |   -cp     | /CopyFiles /CreateFolder /CreateSubFolder
    // |   -of     | /CopyFiles /CreateFolder /CreateSubFolder  /SourceFoldersFile
    // |   -ci     | DefaultCommandIndex (Parameterless)


    /// <summary>
    /// Parse i command line parameters, based on CLParam attribute found in "target" class, i.e. in class that should evaluate it
    /// </summary>
    /// <param name="cla"></param>
    /// <param name="paramReceiver"> targetclass </param>
    public static void Parse(CommandLineArguments cla, object paramReceiver)
    {


        foreach (var pInfo in paramReceiver.GetType().GetProperties())
        {
            CLParam pAttr = GetAttr(pInfo);
            if (pAttr != null)
            {
                // Names are comma separated, e.g. "-cp, /CopyFiles" gives two names for one
                // property; each is trimmed before lookup.
                var list = pAttr.Names.Split(',').ToList();                     // split by comma, we support multiple names for one parameter
                list = list.Select(x => x.Trim()).ToList();

                if (pAttr != null)                                              // null means parameterless property, skip them
                {
                    if (pInfo.PropertyType == typeof(string))                       //  string parmas
                    {
                        foreach (string strName in list)
                        {
                            if (cla.Exists(strName))
                            {
                                // When a parameter appears several times, only its first value is
                                // used; if the property has several names, the last name present
                                // on the command line wins.
                                string s = cla[strName][0];                         // take only the first such param
                                pInfo.SetValue(paramReceiver, s);
                            }
                        }


                    }
                    if (pInfo.PropertyType == typeof(List<string>))                 // list costains parameters, having more instances
                    {
                        foreach (string strName in list)
                        {
                            // A char value of zero means no splitter was set, so List<string>
                            // properties need an explicit splitter.
                            if (pAttr.Splitter == (char)0)
                            {
                                EZLogger.Error( $"Splitter missing, yet wanted to assign List<string> value to {pInfo.PropertyType}"  );
                            }
                            else if (cla.Exists(strName))
                            {
                                List<string> l = new List<string>();
                                // Every occurrence of the parameter is split and the parts are
                                // merged, so "-of a;b -of c" with ';' gives a, b, c.
                                foreach (string str in cla[strName])
                                {
                                    l.AddRange(Split(str, pAttr.Splitter));
                                }
                                pInfo.SetValue(paramReceiver, l);
                            }
                        }

                    }


                    // Only string and List<string> are filled; any other attributed property type
                    // is logged as an error and left unchanged.
                    if (pInfo.PropertyType != typeof(string) && pInfo.PropertyType != typeof(List<string>))
                        EZLogger.Error( $"Called {nameof(CommandLineParamParser)} with unsupported type {pInfo.PropertyType}");
                }
            }
        }
    }

    private static CLParam GetAttr(System.Reflection.PropertyInfo pInfo)
    {
        foreach (var attr in pInfo.GetCustomAttributes(true))
        {
            // An exact type match is used, so attributes derived from CLParam are not found.
            if (attr.GetType() == typeof(CLParam))
                return (CLParam)attr;
        }
        return null;
    }

    private static List<string> Split(string v, char splitter)
    {
        return v.Split(splitter).ToList();
    }
}
