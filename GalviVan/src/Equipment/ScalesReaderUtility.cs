/*
 * Turns a raw character stream from a scale into weight readings. FeedRawData collects characters
 * under an async lock until an end character (ETX, LF, CR or NUL) arrives. It then parses the
 * collected frame with ParseScalesData and publishes the weight, or null if parsing failed, on
 * GotNewWeighIn, also keeping it for GetLastReading. UseNewParser picks between two parsing
 * strategies. ReconnectScales and DisconnectScales only raise request notifications and set
 * ScalesRequired; acting on them is left to subscribers.
 */
using System;
using System.Text.RegularExpressions;

using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nito.AsyncEx;

namespace GalviVan.Equipment
{
    public class ScalesReaderUtility
    {
        private static readonly Lazy<Regex> oldScalesInputRegex = new Lazy<Regex>(() => new Regex("[^KGM0-9-.]", RegexOptions.Compiled));
        private static readonly Lazy<Regex> floatRegex = new Lazy<Regex>(() => new Regex("[^0-9.-]", RegexOptions.Compiled));
        /// <summary>
        /// First choice of the new parser: an optionally signed number with a comma or dot decimal
        /// part, e.g. "+0012.50" or "12,5".
        /// </summary>
        private static readonly Lazy<Regex> mainParserRegex = new Lazy<Regex>(() => new Regex("[+-]?[0-9]+[,.][0-9]+", RegexOptions.Compiled));
        /// <summary>
        /// Second choice: an optionally signed integer followed by optional spaces or tabs and "kg"
        /// in any letter case, e.g. "-125 kg".
        /// </summary>
        private static readonly Lazy<Regex> backupParserRegex = new Lazy<Regex>(() => new Regex(@"[+-]?[0-9]+[ \t]*[kK][gG]", RegexOptions.Compiled));
        /// <summary>
        /// Last choice: any optionally signed run of digits.
        /// </summary>
        private static readonly Lazy<Regex> lastResortParserRegex = new Lazy<Regex>(() => new Regex(@"[+-]?[0-9]+", RegexOptions.Compiled));
        
        const char ASCII_ENDOFTEXT = (char)3; const char ASCII_LF = (char)10; const char ASCII_CR = (char)13; const char ASCII_NULL_TERMINATOR = (char)0;

        readonly char[] potentially_endings = new[] { ASCII_ENDOFTEXT, ASCII_LF, ASCII_CR, ASCII_NULL_TERMINATOR };
        /// <summary>
        /// Starts at 0, not null, so GetLastReading before any complete frame returns 0.
        /// </summary>
        float? lastWeight = 0;
        /// <summary>
        /// Holds the frame being built; it persists between calls, so a frame split across several
        /// FeedRawData calls is joined.
        /// </summary>
        readonly List<char> buff = new List<char>();
        readonly AsyncLock mutex = new AsyncLock();
        readonly Subject<bool> scalesReconnectRequestedSubject = new Subject<bool>();
        public IObservable<bool> ScalesReconnectRequested => scalesReconnectRequestedSubject.AsObservable();
        readonly Subject<bool> scalesDisconnectRequestedSubject = new Subject<bool>();
        public IObservable<bool> ScalesDisconnectRequested => scalesDisconnectRequestedSubject.AsObservable();
        readonly Subject<float?> gotNewWeighInSubject = new Subject<float?>();
        public IObservable<float?> GotNewWeighIn => gotNewWeighInSubject.AsObservable();
        public bool ScalesRequired { get; private set; }
        public bool UseNewParser;

        public ScalesReaderUtility()
        {
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers; the lock keeps overlapping calls
        /// from interleaving on the shared buffer.
        /// </summary>
        public async void FeedRawData(string symbols)
        {
            using (await mutex.LockAsync())
            {
                foreach (var symbol in symbols)
                {
                    // Delimiters arriving with an empty buffer are skipped. For "12.5\r\n", CR
                    // ends the frame and LF then finds the buffer empty, so no empty frame is
                    // parsed.
                    if ((buff.Count == 0) && potentially_endings.Contains(symbol))
                        continue;
                    else if ((buff.Count > 0) && potentially_endings.Contains(symbol))
                    {
                        // A frame that cannot be parsed publishes null, so subscribers still learn
                        // that a frame arrived.
                        if (ParseScalesData(new string(buff.ToArray()), out var val))
                            lastWeight = val;
                        else
                            lastWeight = null;
                        gotNewWeighInSubject.OnNext(lastWeight);
                        buff.Clear();
                    }
                    else
                        buff.Add(symbol);
                }
            }
        }

        /// <summary>
        /// Returns true with weight set when a number was extracted and parsed; otherwise weight
        /// stays 0.
        /// </summary>
        public bool ParseScalesData(string data, out float weight)
        {
            weight = 0.0f;
            string dataClean; 

            if (UseNewParser)
            {
                data = data.Replace(ASCII_NULL_TERMINATOR.ToString(), string.Empty);
                MatchCollection main_matches = mainParserRegex.Value.Matches(data);
                MatchCollection backup_matches;
                MatchCollection lastresort_matches;
                
                // In the new parser, the first decimal number in the frame wins, and the later
                // patterns are tried only if none is found.
                if (main_matches.Count != 0) 
                    dataClean = main_matches[0].Value;
                else
                {                    
                    backup_matches = backupParserRegex.Value.Matches(data);                    
                    if (backup_matches.Count != 0)
                    {
                        var net = backup_matches[0].Value;
                        // floatRegex keeps only digits, '.' and '-', so "+125 kg" becomes "125"
                        // and "-125 kg" becomes "-125".
                        dataClean = floatRegex.Value.Replace(net, string.Empty);
                    }
                    else
                    {                        
                        lastresort_matches = lastResortParserRegex.Value.Matches(data);                        
                        if (lastresort_matches.Count == 0)
                            return false;
                        string lastresort = string.Empty;
                        // Keeps the longest digit run, with ties going to the later one. For "ID 7
                        // W 0150 T 02" the matches are "7", "0150" and "02", giving "0150".
                        foreach (Match match in lastresort_matches) 
                        {                            
                            if (lastresort == string.Empty)
                                lastresort = match.Value;
                            else
                            {
                                if (match.Length >= lastresort.Length)
                                    lastresort = match.Value;
                            }
                        }                        
                        dataClean = lastresort;
                    }                    
                }                
            }
            else
            {
                // The old parser trims the frame, applies the first filter, then floatRegex, which
                // removes the letters K, G and M that the first filter let through.
                var net = oldScalesInputRegex.Value.Replace(data.Trim(), string.Empty);
                dataClean = floatRegex.Value.Replace(net, string.Empty);
            }

            // A comma decimal separator is turned into a dot and parsed with the invariant
            // culture, so "0012,50" gives 12.5; a string emptied by cleanup returns false.
            return System.Single.TryParse(dataClean.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out weight); 
        }

        public void ReconnectScales()
        {
            // Subject observers run during OnNext, so they see ScalesRequired before it is
            // updated.
            this.scalesReconnectRequestedSubject.OnNext(true);
            ScalesRequired = true;
        }

        public void DisconnectScales()
        {
            this.scalesDisconnectRequestedSubject.OnNext(true);
            ScalesRequired = false;
        }

        /// <summary>
        /// A one-shot read: the stored weight is returned as a double and cleared, so a second call
        /// returns null until a new frame arrives. Widening float to double keeps the float's
        /// rounding, e.g. 0.1f comes back as 0.10000000149011612.
        /// </summary>
        public double? GetLastReading()
        {
            float? lw = lastWeight.HasValue ? lastWeight.Value : null;
            lastWeight = null;
            return lw.HasValue ? (double?)lw.GetValueOrDefault() : null;
        }
    }
}
