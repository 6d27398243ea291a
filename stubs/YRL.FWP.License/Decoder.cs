// 代替品: 製造元のライセンスライブラリ YRL.FWP.License の代わり。
// キーの形式は製造元のものなので、どのコードもライセンスキーとして認めない。
using System;

namespace YRL.FWP.License
{
    public class Decoder
    {
        public Decoder(string code)
        {
        }

        public bool IsLicenseKey
        {
            get { return false; }
        }

        public int LicenseCount
        {
            get { return 0; }
        }

        public DateTime? ExpirationDate
        {
            get { return null; }
        }
    }
}
