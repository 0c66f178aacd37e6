/*
 * Parses an "items=start-end" range header into a RangeRequest and formats the matching
 * "start-end/total" response value.
 */
using System;
using System.ComponentModel;
using System.Web;

namespace ActiveDirectoryLogin.Components
{
    public static class RequestUtils
    {
        public struct RangeRequest
        {
            /// <summary>
            /// The DefaultValue attributes do not set anything. Because default(RangeRequest) has
            /// End 0, GetRangeFromHeader assigns -1 explicitly.
            /// </summary>
            [DefaultValue(0)]
            public int Start { get; set; }
            [DefaultValue(-1)]
            public int End { get; set; }
        }

        internal static RangeRequest GetRangeFromHeader(string rangeRequest)
        {
            RangeRequest range = default(RangeRequest);

            if (!string.IsNullOrEmpty(rangeRequest))
            {
                // Takes the text between "items=" and the first "-". For example, "items=0-24"
                // gives Start 0 and End 24.
                range.Start = Convert.ToInt32(rangeRequest.Substring(rangeRequest.IndexOf("items=") + 6,
                                              rangeRequest.IndexOf("-") - (rangeRequest.IndexOf("items=") + 6)));
                range.End = Convert.ToInt32(rangeRequest.Substring(rangeRequest.IndexOf("-") + 1,
                                            rangeRequest.Length - rangeRequest.IndexOf("-") - 1));
            }
            else
            {
                range.Start = 0;
                range.End = -1;
            }

            return range;
        }

        internal static string GetRangeResponse(RangeRequest rangeRequest, int totalCount)
        {
            // End is capped at totalCount. For example, Start 0, End 99 and a total of 40 give
            // "0-40/40".
            string end = rangeRequest.End < totalCount ? rangeRequest.End.ToString() : totalCount.ToString();

            return rangeRequest.Start.ToString() + "-" + end + "/" + totalCount.ToString();
        }
    }

}
