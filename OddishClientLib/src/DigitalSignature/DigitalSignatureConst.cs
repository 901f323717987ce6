








/*
 * Holds two mutable static settings: 2 tries on failure and a single-sign timeout of 60 * 16 = 960
 * seconds.
 */
namespace OddishClientLib.DigitalSignature

{
    class DigitalSignatureConst

    {

        public DigitalSignatureConst()

        {

        }



        public static int TIMES_TO_TRY_WHEN_FAIL = 2;

        public static int TIMEOUT_SINGLE_SIGN_SEC = 60 * 16;

    }

}
