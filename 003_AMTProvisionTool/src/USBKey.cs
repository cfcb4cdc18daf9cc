/*
 * Wraps one drive letter and works on that drive's root. ValidateBin inspects Setup.bin and
 * returns BinFileStatus flags, Format runs format.com on the drive, and CopyBinToDrive moves a
 * file to Setup.bin there. The letter, validated and lowercased in the constructor, is the only
 * state. Format and CopyBinToDrive report failure by throwing, while ValidateBin turns its errors
 * into flags.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace AMTProvisionTool
{
    public class USBKey
    {
        //-------------------------------------------------------------------------
        // Members
        //-------------------------------------------------------------------------
        private readonly char driveLetter;


        //-------------------------------------------------------------------------
        // Methods
        //-------------------------------------------------------------------------

        /// <summary>
        /// Constructor of USBKey class.
        /// </summary>
        /// <param name="driveLetter">The drive letter of USB Key. It can only be one character.
        /// It should be without colon.
        /// </param>
        public USBKey(String driveLetter)
        {
            driveLetter = driveLetter.Trim();
            // After trimming, accepts one letter with an optional trailing colon: " E: " becomes
            // "E:" and is stored as 'e', while "EF" or an empty string throws ArgumentException. A
            // null argument fails at Trim before the regex runs.
            Regex commandLineRegex = new Regex("^[A-Za-z]:?$");
            if (commandLineRegex.Match(driveLetter).Success)
            {
                this.driveLetter = driveLetter.ToLower()[0];
            }
            else
            {
                throw new ArgumentException("Invalid drive letter string.",
                    "driveLetter");
            }
        }

        public char DriveLetter
        {
            get { return this.driveLetter; }
        }

        public string BinFilePath
        {
            get { return DriveLetter.ToString() + ":\\Setup.bin"; }
        }

        public BinFileStatus ValidateBin()
        {
            BinFileStatus ret = BinFileStatus.OK;
            try
            {
                // Seeded with 1, the value the check below accepts, and passed by ref so
                // GetClusterUsageInfo can overwrite it.
                Int32 mainBinOffset = 1;
                FileInfo binFile = new FileInfo(this.BinFilePath);
                if (!binFile.Exists)
                {
                    throw new System.IO.FileNotFoundException();
                }
                // A nonzero return sets Fragmented. Flags accumulate, so a nonzero return together
                // with an offset of 3 yields Fragmented | NotAtLBA0, value 0x6.
                Int32 uRC = DefragUtils.GetClusterUsageInfo(BinFilePath, ref mainBinOffset);
                if (uRC != 0)
                {
                    ret |= BinFileStatus.Fragmented;
                }
                if (mainBinOffset != 1)
                {
                    ret |= BinFileStatus.NotAtLBA0;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                ret |= BinFileStatus.NotFound;
            }
            catch
            {
                // Any other exception becomes UnknownProblem instead of propagating.
                ret |= BinFileStatus.UnknownProblem;
            }
            return ret;
        }

        /// <summary>
        /// Format the USB key.
        /// </summary>
        /// <param name="quickformat">Ture if the format function use quick mode.</param>
        public void Format(bool quickformat)
        {
            string argument = "";
            if (quickformat)
            {
                argument = " /Q";
            }
            // For drive e in quick mode the arguments are "e: /FS:FAT /V: /Y /Q". /Y answers
            // format's confirmation prompt, so the run needs no input.
            ProcessStartInfo psi = new ProcessStartInfo("format.com",
                this.driveLetter.ToString() + ": /FS:FAT /V: /Y" + argument);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            Process p = new Process();
            p.StartInfo = psi;
            p.Start();
            // Blocks the calling thread until format exits; ExitCode can only be read after that.
            p.WaitForExit();

            if (p.ExitCode != 0)
            {
                throw new ApplicationException("Format failed");
            }

        }

        /// <summary>
        /// Copy the bin file (Setup.bin) to the drive. 
        /// NOTE: Original usb bin file WILL BE REMOVED after copy.
        /// </summary>
        /// <param name="absolutePath">The abosulte path of the Setup.bin</param>
        public void CopyBinToDrive(String absolutePath)
        {
            try
            {
                string destPath = driveLetter.ToString() + ":\\Setup.bin";
                // File.Copy does not overwrite, so an existing Setup.bin on the drive makes it
                // throw. The source is deleted only after a successful copy, and any failure is
                // rethrown as an IOException wrapping the original.
                File.Copy(absolutePath, destPath);
                File.Delete(absolutePath);
            }
            catch (Exception e)
            {
                throw new IOException("Bin File IO exception. See inner exception details", e);
            }
        }
    }
}
