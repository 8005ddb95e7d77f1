using System;
using System.Collections.Generic;
using Torvoza.ApiBusiness;

namespace Example
{
    /// <summary>
    /// Plays the host application: records each line customer,seller,platform,api,os read from
    /// standard input, then reports them at the end of input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                ApiCallRecordBusiness.AddRecored(new List<string>(line.Split(',')));
            }
            ApiCallRecordBusiness.DisposedBefore();
        }
    }
}
