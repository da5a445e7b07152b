/*
 * Converts a raw 8-bit audio file into a packed 4-bit file about a quarter of the input's byte
 * length. Input bytes are averaged in pairs, and each average keeps its top four bits, scaled by
 * the volume factor and clamped to 0–15. Two such values are packed per output byte, the first in
 * the high nibble. The number of clamped values is printed after writing, and any exception ends
 * the run with its message.
 */
using System;
using System.IO;

namespace _to4
{
	class Program
	{
		static void Main(string[] args)
		{
		    byte[] buffer, result;

		    int origLenght, index;
		    double multiplier;
		    int clipedSampleCount = 0;

		    try
		    {
                // Exactly three arguments are required; otherwise usage is printed and no file is
                // touched.
                if (args.GetLength(0) != 3)
		        {
		            System.Console.Write("Usage: 8to4 [input] [output] [volume]\n" +
                        "Input: 8 bit / 8000 Hz RAW audio\n" +
                        "Output: 4 bit / 8000 Hz RAW audio\n" +
                        "Volume can be any float\n");
		            return;
		        }

		        multiplier = double.Parse(float.Parse(args[2]).ToString());

			    // Read buffer
				 FileStream file_handler = System.IO.File.Open(args[0], FileMode.Open);
				 origLenght = (int)file_handler.Length;
				 buffer = new byte[origLenght];
				 file_handler.Read(buffer, 0, (int)file_handler.Length);
				 file_handler.Close();

			    // Downsample to 4k
			    byte[] buffer4k = new byte[origLenght >> 1];
			    index = 0;
			    // Odd trailing byte is dropped: 5 input bytes give 2 averaged samples. Only full
			    // pairs are read, so buffer[index + 1] stays in range.
			    while (index < (origLenght & ~1))
			    {
			        // Averaging each pair halves the sample count; for example, bytes 200 and 100
			        // give 150.
			        buffer4k[index >> 1] = (byte)((buffer[index] + buffer[index + 1]) >> 1);
			        index += 2;
			    }
                // origLenght now holds the number of averaged samples, which bounds the packing
                // loop.
                origLenght >>= 1;

			    // Reduce to 4 bit sample
			    result = new byte[origLenght >> 1];
			    index = 0;
                while (index < (origLenght & ~1))
                {
                    // Get each sample
			        var firstSample = (int)((buffer4k[index] >> 4) * multiplier);
			        var secSample = (int) ((buffer4k[index + 1] >> 4) * multiplier);

                    // Clip if needed
			        if (firstSample > 0xF)
			        {
			            firstSample = 0x0F;
			            clipedSampleCount++;
			        }
			        else if (firstSample < 0)
			        {
			            firstSample = 0;
			            clipedSampleCount++;
			        }

                    if (secSample > 0xF)
                    {
                        secSample = 0x0F;
                        clipedSampleCount++;
                    }
                    else if (secSample < 0)
                    {
                        secSample = 0;
                        clipedSampleCount++;
                    }

                    // Write 2 samples in one byte
                    result[index >> 1] = (byte)((firstSample << 4) | secSample);

                    index += 2;
                }
                // Halved again, origLenght is the packed byte count written below, so an odd
                // sample count loses its last sample.
                origLenght >>= 1;

			    // Write buffer
				 FileStream file_writer = System.IO.File.Open(args[1], FileMode.Create);
				 file_writer.Write(result, 0, origLenght);
				 file_writer.Close();

				 System.Console.Write("Done...\n# cliped samples: " + clipedSampleCount + "\n");
		    }
		    catch (Exception ex)
		    {
		        System.Console.Write("Some error occoured: " + ex.Message + "\n");
		    }
		}
	}
}
