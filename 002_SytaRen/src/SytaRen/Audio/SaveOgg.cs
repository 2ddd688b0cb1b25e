using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using OggVorbisEncoder;
using UnityEngine;

namespace SytaRen.Audio
{
    /// <summary>
    /// Encodes AudioClip audio to Ogg Vorbis bytes, either through an NAudio conversion stream or
    /// through the managed OggVorbisEncoder pipeline.
    /// </summary>
    public class SaveOgg
    {
        /// <summary>
        /// Samples per channel handed to the encoder per chunk; with 2 bytes per sample, one read
        /// is 2048 bytes.
        /// </summary>
        private const int SampleSize = 1024;

        /// <summary>
        ///     Convert the AudioClip into Ogg Vorbis compressed bytes
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        public static byte[] ToOggBytesNAudio(AudioClip clip)
        {
            var sampleRate = clip.frequency;
            var numberOfChannels = clip.channels;
            var bitsPerSample = 16;

            var desiredFormat = new WaveFormat(sampleRate, bitsPerSample, numberOfChannels);
            // Worked numbers for a 22050 Hz mono clip: 22050 Hz, 1 channel, 44100 average bytes
            // per second, block align 1, 16 bits.
            var tempFormat = WaveFormat.CreateCustomFormat(WaveFormatEncoding.Vorbis1, sampleRate * numberOfChannels, 1, sampleRate * 2 * numberOfChannels, numberOfChannels, 16);
            // The WAV bytes carry a RIFF header, which WaveFileReader needs to learn the source
            // format.
            using (var stream = new MemoryStream(SaveWav.ToWavBytes(clip)))
            using (var wavStream = new WaveFileReader(stream))
            using (var conversionStream = new WaveFormatConversionStream(tempFormat, wavStream))
            using (var outStream = new MemoryStream())
            {
                conversionStream.CopyTo(outStream);
                return outStream.ToArray();
            }
        }

        /// <summary>
        ///     Convert the AudioClip into Ogg Vorbis compressed bytes
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        public static byte[] ToOggBytes(AudioClip clip)
        {
            // Any encoding failure is logged and turned into a null result, so callers must handle
            // null.
            try
            {
                return ToOggBytes(SaveWav.ToWavBytes(clip), clip.frequency);
            }
            catch (Exception e)
            {
                Debug.LogError("Ogg encoding error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Scans two bytes at a time, at most 30 reads (60 bytes), for 0x64 0x61. On a match it
        /// consumes 6 more bytes, leaving the stream at the first byte after them. Only even
        /// offsets are checked. If nothing matches, the stream stays wherever the scan stopped.
        /// </summary>
        private static void StripWavHeader(Stream stdin)
        {
            var bytes = new byte[6];
            for (int i = 0; i < 30 && stdin.Read(bytes, 0, 2) > 0; i++)
            {
                if (bytes[0] == 0x64 && bytes[1] == 0x61)
                {
                    // Found data
                    stdin.Read(bytes, 0, 6);
                    return;
                }
            }
        }


        /// <summary>
        ///     Convert the 16 bit WAV bytes into Ogg Vorbis compressed bytes
        /// </summary>
        /// <param name="wavBytes"></param>
        /// <param name="sampleRate"></param>
        /// <param name="baseQuality"></param>
        /// <returns></returns>
        public static byte[] ToOggBytes(byte[] wavBytes, int sampleRate, float baseQuality = 0.6f)
        {
            // Paired with StopWatch.Stop just before the return.
            StopWatch.Start("Ogg Encoder");

            using (var outStream = new MemoryStream(wavBytes))
            using (var memoryStream = new MemoryStream())
            {
                StripWavHeader(outStream);
                //
                // Stage 1: Initialize the Ogg Vorbis encoder
                //

                // Describes the format and quality of the audio -
                var info = VorbisInfo.InitVariableBitRate(2, sampleRate, baseQuality);

                // Each Ogg file requires a unique stream identifier, and we'll just use a random number
                var streamSerialNumber = new System.Random().Next();

                // Build the outbound Ogg pages and collect them into our Memory
                var oggStream = new OggStream(streamSerialNumber);

                {
                    // As per the spec, the first 3 packets of an Ogg Vorbis stream are the info packet,
                    // the comments packet (can be empty but must be present), and the books packet,
                    // which we build here and submit directly.

                    // Stage 1a. Describe the format using an info packet
                    var headerBuilder = new HeaderPacketBuilder();
                    var comments = new Comments();

                    var infoPacket = headerBuilder.BuildInfoPacket(info);
                    var commentsPacket = headerBuilder.BuildCommentsPacket(comments);
                    var booksPacket = headerBuilder.BuildBooksPacket(info);

                    // The three header packets must go in this order before any audio packet.
                    oggStream.PacketIn(infoPacket);
                    oggStream.PacketIn(commentsPacket);
                    oggStream.PacketIn(booksPacket);

                    OggPage page = new OggPage();

                    // Flush to force audio data onto its own page per the spec
                    while (oggStream.PageOut(ref page, true))
                    {
                        memoryStream.Write(page.Header, 0, page.Header.Length);
                        memoryStream.Write(page.Body, 0, page.Body.Length);
                    }
                }

                //
                // Stage 2: Next read in the AudioClip samples. The numbers are interleaved so we're doing all of the left
                // channels samples not 1 by 1 but as chunks specified by the SampleSize(also why we are taking channels into 2)
                //

                OggVorbisEncoder.ProcessingState processingState = OggVorbisEncoder.ProcessingState.Create(info);

                // We expect input in 32 bit floating point, with the samples as letf/right channel pairs
                // This chunked approach allows us to process large files
                // (and lets us do all the interesting stuff while we're loading data, such as calculate the spectrum)

                float[][] arrSamples = new float[info.Channels][];
                // The encoder was set up with 2 channels, so both channel arrays must exist. The
                // mono input is written to both of them.
                arrSamples[0] = new float[SampleSize]; //SampleSize = 1024
                arrSamples[1] = new float[SampleSize];

                // Two bytes per 16-bit sample.
                int bytesPerChunk = 2;

                byte[] bytes = new byte[SampleSize * bytesPerChunk]; //SampleSize = 1024; BytesPerChunk = 2; so 1024 samples at a time, 2 bytes a piece, for 2 channels
                while (!oggStream.Finished)
                {
                    // An odd byte count loses its last byte to the integer division below.
                    int bytesRead = outStream.Read(bytes, 0, bytes.Length);

                    // The loop keeps running after end-of-stream is written, until the final
                    // packets are paged and oggStream reports Finished.
                    if (bytesRead == 0)
                    {
                        // End of stream, we're done
                        processingState.WriteEndOfStream();
                    }
                    else
                    {
                        int samplesRead = bytesRead / bytesPerChunk;
                        for (int i = 0; i < samplesRead; i++)
                        {
                            //Bytes to Int to Float https://stackoverflow.com/questions/34119599/convert-byte-to-double-or-float-c-sharp
                            float sample = ((short)(bytes[(i * 2) + 1] << 8 | bytes[(i * 2) + 0] & 0xff)) / (32768.0f);
                            arrSamples[0][i] = sample;
                            arrSamples[1][i] = sample;
                        }

                        // Ogg Spec: The audio samples are bit-packed into octets according to the Vorbis I specification.
                        // https://xiph.org/vorbis/doc/Vorbis_I_spec.html
                        processingState.WriteData(arrSamples, samplesRead);
                    }
                    // This whole section actually writes the entire thing
                    OggPacket packet = new OggPacket();

                    // The Finished checks stop page output once the end-of-stream page has been
                    // written.
                    while (!oggStream.Finished && processingState.PacketOut(ref packet))
                    {
                        oggStream.PacketIn(packet);

                        OggPage page = new OggPage();

                        // Without forcing, PageOut only returns full pages; the rest stays
                        // buffered until more packets or end of stream.
                        while (!oggStream.Finished && oggStream.PageOut(ref page, false))
                        {
                            memoryStream.Write(page.Header, 0, page.Header.Length);
                            memoryStream.Write(page.Body, 0, page.Body.Length);
                        }
                    }
                }
                var output = memoryStream.ToArray();
                StopWatch.Stop();
                return output;
            }
        }
    }
}
