/*
 * Holds one lazily created, process-wide instance carrying two settable numbers, so every caller
 * reading or writing through Instance shares the same two values.
 */
using System;
using NAudio.Wave;
using BLUE.Global.DAO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Media;
using System.Threading;
using Google.Protobuf.Collections;
using BLUE.Global.Abstract;
using Grpc.Auth;
using Grpc.Core;

namespace BLUE.Global.Tools
{
    #region Google Thread Util 

    public sealed class GoogleSpeechApi2 {
        /// <summary>
        /// Lazy in its default mode runs the factory once, on first access to Instance, even under
        /// concurrent first calls.
        /// </summary>
        private static readonly Lazy<GoogleSpeechApi2> lazy =
        new Lazy<GoogleSpeechApi2>(() => new GoogleSpeechApi2());
        public static GoogleSpeechApi2 Instance { get { return lazy.Value; } }
        public double ValueOne { get; set; }
        public double ValueTwo { get; set; }

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private GoogleSpeechApi2() {
        }
    }
    #endregion
}
