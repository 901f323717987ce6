

/*
 * A serializable holder for one MD5 byte array; the array passed to the constructor is stored as
 * given, not copied.
 */
using System;






namespace OddishClientLib.DigitalSignature

{
    [Serializable]

    public class DigitalSignatureDatabaseItem

    {

        // For db data conversion

        public byte[] Md5 { get; set; }



        public DigitalSignatureDatabaseItem()

        {



        }



        public DigitalSignatureDatabaseItem(byte[] md5)

        {

            Md5 = md5;

        }

    }

}
