/*
 * Sorts AlarmHistory items by Source in natural order. Each Source is cut into alternating runs of
 * ASCII digits and other characters, and the runs are compared in pairs: digit runs by integer
 * value, text runs with culture-aware string CompareTo. The first unequal pair decides. A Source
 * that runs out first sorts earlier, and any exception makes the pair equal.
 */
using RCWebViewDBLibrary.Models;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Models
{
    public class SourceComparer : IComparer<AlarmHistory>
    {
        /// <summary>
        /// For Pump9 versus Pump10, the runs Pump and Pump tie, then 9 and 10 compare as numbers,
        /// giving -1; a plain string compare would put Pump10 first.
        /// </summary>
        public int Compare(AlarmHistory itemA, AlarmHistory itemB)
        {
            int result = 0;

            try
            {
                string wipSourceA = itemA.Source;
                string wipSourceB = itemB.Source;
                int intItem = 0;
                bool done = false;

                while (!done)
                {
                    string digitSourceA = string.Empty;
                    string digitSourceB;

                    // The first character picks the kind of run, and the run always holds at least
                    // that character, so every pass shortens both strings and the loop ends.
                    if (int.TryParse(wipSourceA[0].ToString(), out intItem))
                    {
                        // The pattern matches from index 0 because that character is a digit, so
                        // Groups[0] is the whole leading digit run.
                        Match matchSourceA = Regex.Match(wipSourceA, "[0-9]*");

                        if (matchSourceA.Success)
                        {
                            digitSourceA = matchSourceA.Groups[0].Value;
                        }
                    }
                    else
                    {
                        Match matchSourceA = Regex.Match(wipSourceA, "[^0-9]*");

                        if (matchSourceA.Success)
                        {
                            digitSourceA = matchSourceA.Groups[0].Value;
                        }
                    }

                    digitSourceB = string.Empty;

                    if (int.TryParse(wipSourceB[0].ToString(), out intItem))
                    {
                        Match matchSourceB = Regex.Match(wipSourceB, "[0-9]*");

                        if (matchSourceB.Success)
                        {
                            digitSourceB = matchSourceB.Groups[0].Value;
                        }
                    }
                    else
                    {
                        Match matchSourceB = Regex.Match(wipSourceB, "[^0-9]*");

                        if (matchSourceB.Success)
                        {
                            digitSourceB = matchSourceB.Groups[0].Value;
                        }
                    }

                    wipSourceA = wipSourceA.Substring(digitSourceA.Length, wipSourceA.Length - digitSourceA.Length);
                    wipSourceB = wipSourceB.Substring(digitSourceB.Length, wipSourceB.Length - digitSourceB.Length);

                    if (!int.TryParse(digitSourceA, out intItem) && !int.TryParse(digitSourceB, out intItem))
                    {
                        result = digitSourceA.CompareTo(digitSourceB);

                        if (result != 0)
                        {
                            done = true;
                        }
                    }
                    else if (int.TryParse(digitSourceA, out intItem) && int.TryParse(digitSourceB, out intItem))
                    {
                        // Both runs parse as int, so 007 and 7 tie and the walk moves on to the
                        // next runs.
                        int sourceAInt = Convert.ToInt32(digitSourceA);
                        int sourceBInt = Convert.ToInt32(digitSourceB);
                        result = 0;

                        if (sourceAInt > sourceBInt)
                        {
                            result = 1;
                        }
                        else if (sourceAInt < sourceBInt)
                        {
                            result = -1;
                        }

                        if (result != 0)
                        {
                            done = true;
                        }
                    }
                    else
                    {
                        // One run is digits and the other is text, or one digit run is too long
                        // for int; the string compare decides and the loop stops whatever its
                        // result.
                        result = digitSourceA.CompareTo(digitSourceB);
                        done = true;
                    }

                    if (!done)
                    {
                        // Reached only while every run so far has tied, so Tank sorts before
                        // Tank2.
                        if (wipSourceA.Length == 0 && wipSourceB.Length == 0)
                        {
                            result = 0;
                            done = true;
                        }
                        else if (wipSourceA.Length == 0)
                        {
                            result = -1;
                            done = true;
                        }
                        else if (wipSourceB.Length == 0)
                        {
                            result = 1;
                            done = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A null item or a null or empty Source throws inside the loop and ends up here,
                // so the pair counts as equal.
                result = 0;
            }

            return result;
        }
    }
}
