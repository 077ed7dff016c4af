using System.Collections.Generic;

namespace QSRClient
{
    /// <summary>
    /// ライセンスサーバーの応答 (JSON)
    /// </summary>
    public class QSMResponse
    {
        /// <summary>
        /// 0 は成功、それ以外はエラー
        /// </summary>
        public int status;

        /// <summary>
        /// 成功時の値 (先頭がZipファイルのパスワード)
        /// </summary>
        public List<string> val;

        public string ErrorDetail;
    }
}
