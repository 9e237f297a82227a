/*
 * Defines the integer result codes the server returns, as public constants grouped by feature
 * area. 0 means success and every error is negative, mostly in blocks of a thousand or a hundred
 * per area: -12xxx for account, -15xxx for validation, -25xxx for rooms and -62xxx for PDF
 * sharing. Because they are const, each value is compiled into every caller, so changing one means
 * rebuilding the code that uses it.
 */
namespace Delta.Network
{
    /// <summary>
    /// Several names share one value. ERROR_INVALID_WEB_TOKEN_LOGIN and ERROR_UNKNOWN are both
    /// -10000. ERROR_DIRECT_LINK_ALLOW_NOT_CHARACTOR equals ERROR_ACCOUNT_GUEST_UUID_DISABLE
    /// (-20003), and ERROR_TICKET_CODE_TIMEOUT equals ERROR_DIRECT_LINK_ALLOW_EVENT_OUTSIDE_HOURS
    /// (-36013). Every GIMMICK_CONTENT code except -37002 reuses a DB, URL, binary, thumbnail or
    /// world code. A received number cannot tell such names apart, and a switch cannot list two of
    /// them as separate case labels. ERROR_ACCOUNT_KICKED (-42003) lies outside its group's -20xxx
    /// range.
    /// </summary>
    public class ServerError
    {
        ///////////////////////////////////////////////////
        // 通信系 	                                    //
        ///////////////////////////////////////////////////
        //リクエスト成功
        public const int SUCCEED = 0x00;
        //未知のエラー
        public const int ERROR_UNKNOWN = -10000;
        //メンテナンス
        public const int ERROR_MAINTENANCE = -11001;

        ///////////////////////////////////////////////////
        // アカウント系 	                                //
        ///////////////////////////////////////////////////
        //認証失敗
        public const int ERROR_AUTH = -12000;
        //無効なセッション
        public const int ERROR_INVALID_SESSION = -12001;
        //無効なアクセストークン
        public const int ERROR_INVALID_TOKEN = -12002;
        //無効なデバイス
        public const int ERROR_INVALID_DEVICE = -12003;
        //パスワード不一致
        public const int ERROR_INVALID_PASSWORD = -12004;
        //ログインロック中（ログイン失敗）
        public const int ERROR_INVALID_LOGIN_LOCK = -12005;
        //不正なアプリバージョン（アプリのバージョンが更新され、利用できない）
        public const int ERROR_INVALID_APP_VERSION = -12006;
        //多重ログイン（ユーザが他デバイス等でログインした）
        public const int ERROR_INVALID_MULTIPLE_LOGIN = -12007;
        // ゲストログイン拒否（WebView）
        public const int ERROR_INVALID_WEB_TOKEN_LOGIN = -10000;


        ///////////////////////////////////////////////////
        // DB系 	                                    //
        ///////////////////////////////////////////////////
        //パラメータ保存エラー
        public const int ERROR_DB_PARAMETER_SAVE = -13000;
        //パラメータ読込エラー
        public const int ERROR_DB_PARAMETER_LOAD = -13001;
        //新規レコード登録エラー
        public const int ERROR_DB_PARAMETER_CREATE = -13002;
        //パラメータ削除エラー
        public const int ERROR_DB_PARAMETER_DELETE = -13003;


        ///////////////////////////////////////////////////
        // URL系	                                    //
        ///////////////////////////////////////////////////
        //URL参照不可
        public const int ERROR_URL_NOT_FOUND = -14000;
        //URLアクセス不可
        public const int ERROR_URL_CAN_NOT_ACCESS = -14001;


        ///////////////////////////////////////////////////
        // バリデーション系 	                            //
        ///////////////////////////////////////////////////
        //バリデーションエラー
        public const int ERROR_VALIDATION = -15000;
        //バリデーションエラー：文字列（テキスト）
        public const int ERROR_VALIDATION_STR = -15001;
        //バリデーションエラー：数値（整数）
        public const int ERROR_VALIDATION_INT = -15002;
        //バリデーションエラー：日時
        public const int ERROR_VALIDATION_DATE = -15003;
        //バリデーションエラー：メールアドレス
        public const int ERROR_VALIDATION_EMAIL = -15004;
        //バリデーションエラー：パスワード
        public const int ERROR_VALIDATION_PASSWORD = -15005;
        //バリデーションエラー：認証情報不正
        public const int ERROR_VALIDATION_AUTH = -15010;
        //バリデーションエラー：ログイン情報不正
        public const int ERROR_VALIDATION_LOGIN = -15011;
        //バリデーションエラー：ログアウト情報不正
        public const int ERROR_VALIDATION_LOGOUT = -15012;
        //バリデーションエラー：メールアドレスが重複
        public const int ERROR_VALIDATION_DUPLICATE_MAIL = -15013;
        //バリデーションエラー：ＮＧワードがある
        public const int ERROR_VALIDATION_NG_WORD = -15014;


        ///////////////////////////////////////////////////
        // バイナリデータ取り扱い系 	                    //
        ///////////////////////////////////////////////////
        //指定のバイナリファイルがアップロード済みでない
        public const int ERROR_BINARY_NOT_FOUND = -16000;
        //指定のバイナリファイルにアクセスできない
        public const int ERROR_BINARY_CAN_NOT_ACCESS = -16001;
        //バイナリデータのアップロードに失敗
        public const int ERROR_BINARY_UPLOAD = -16002;
        //新規レコード登録エラー
        public const int ERROR_BINARY_CREATE = -16003;
        //バイナリファイルの削除時にエラー
        public const int ERROR_BINARY_DELETE = -16004;
        //バイナリファイルにバリデーションエラー
        public const int ERROR_BINARY_VALIDATION = -16005;
        //バイナリファイルにカテゴリが無い
        public const int ERROR_BINARY_UNDEFINED = -16006;


        ///////////////////////////////////////////////////
        //サムネイル処理系	                            //
        ///////////////////////////////////////////////////
        //サムネイル画像がアップロード済みでない
        public const int ERROR_THUMBNAIL_NOT_FOUND = -17000;
        //サムネイルエラー：指定の画像がアップロード済みかチェックしたがアップされていなかった
        public const int ERROR_THUMBNAIL_VALIDATION = -17001;
        // サムネイル画像のアップロードに失敗
        public const int ERROR_THUMBNAIL_UPLOAD = -17002;


        ///////////////////////////////////////////////////
        // ワールド系	                                //
        ///////////////////////////////////////////////////
        // ワールドが存在しない
        public const int ERROR_TRADE_WORLD_NOT_FOUND = -18000;
        // ワールド：アクセスできない
        public const int ERROR_TRADE_WORLD_CAN_NOT_ACCESS = -18001;
        // ワールド：名称が重複している
        public const int ERROR_TRADE_WORLD_DUPLICATE_NAME = -18002;
        // ワールド：削除出来ない
        public const int ERROR_TRADE_WORLD_CAN_NOT_REMOVE = -18003;


        ///////////////////////////////////////////////////
        // 商流系（アバター）                       //
        ///////////////////////////////////////////////////
        // アバターが存在しない
        public const int ERROR_TRADE_AVATAR_NOT_FOUND = -18100;
        // アバター：既に購入している
        public const int ERROR_TRADE_AVATAR_ALREADY_BOUGHT = -18101;
        // アバター：アクセスできない
        public const int ERROR_TRADE_AVATAR_CAN_NOT_ACCESS = -18102;
    
        ///////////////////////////////////////////////////
        // 商流系（アイテム）                       //
        ///////////////////////////////////////////////////
        // アイテムが存在しない
        public const int ERROR_TRADE_ITEM_NOT_FOUND = -18200;

        /////////////////////////////////////////////////////////
        // 商流系（商品チケット）
        /////////////////////////////////////////////////////////
        // 商品チケット： 既に申し込み済み
        public const int ERROR_TRADE_TICKET_ALREADY_REQUEST = -18300;
        // 商品チケット：既に購入済み
        public const int ERROR_TRADE_TICKET_ALREADY_BOUGH = -18301;
        // 商品チケット：商品が存在しない
        public const int ERROR_TRADE_TICKET_NOT_FOUND = -18302;
        // 商品チケット：購入申し込みが不要な商品購入を試みた
        public const int ERROR_TRADE_TICKET_NOT_NEED = -18303;
        // 商品チケット：抽選対象の商品を抽選無しに対象商品に加算しようとした
        public const int ERROR_TRADE_TICKET_NEED_LOTTERY = -18304;
        // 商品チケット：抽選時に在庫がない
        public const int ERROR_TRADE_TICKET_STOCK_NOTHING = -18305;
        // 商品チケット：抽選期間外
        public const int ERROR_TRADE_TICKET_NO_SELL_PERIOD = -18306;
        //商品チケット：チケットサーバーから購入失敗したが、ローカルでの解析上は成功してしまった
        public const int ERROR_TRADE_TICKET_BUY = -18307;


        /////////////////////////////////////////////////////////
        // フレンド系
        /////////////////////////////////////////////////////////
        // フレンド申請できません
        public const int ERROR_FRIEND_CAN_NOT_REQUEST = -19000;
        // フレンドを許可できません
        public const int ERROR_FRIEND_CAN_NOT_ACCEPT = -19001;
        // フレンド：バリデーションエラー
        public const int ERROR_FRIEND_VALIDATION = -19002;
        // フレンド：削除
        public const int ERROR_FRIEND_DELETE = -19003;
        // フレンド：重複
        public const int ERROR_FRIEND_DUPLICATE = -19004;
        // フレンド要請：相手に拒否された
        public const int ERROR_FRIEND_REQUEST_REJECT = -19007;
        // フレンド：相手が公開設定になっていない
        public const int ERROR_FRIEND_NOT_PUBLIC = -19005;
        // フレンド：フレンド数最大に達している
        public const int ERROR_FRIEND_MAX = -19006;


        /////////////////////////////////////////////////////////
        // サークル系
        /////////////////////////////////////////////////////////
        // すでに参加中
        public const int ERROR_CIRCLE_ALEADY_JOINED       = -19401;
        // サークルが存在しない
        public const int ERROR_CIRCLE_NOT_EXIST           = -19402;
        // サークルの参加人数が満員
        public const int ERROR_CIRCLE_MEMBER_MAX          = -19404;
        // サークル：加入申請する対象がない
        public const int ERROR_CIRCLE_REQUEST_NOT_EXIST   = -19405;
        // サークル：権限なしで更新操作
        public const int ERROR_CIRCLE_NO_RIGHT            = -19406;
        // サークル：参加していない
        public const int ERROR_CIRCLE_NOT_JOINED          = -19407;


        /////////////////////////////////////////////////////////
        // ユーザ系（お気に入り）
        /////////////////////////////////////////////////////////
        // お気に入りが登録されていない
        public const int ERROR_USER_FAVORITE_NOT_FOUND = -19100;
        // お気に入りが無効
        public const int ERROR_USER_FAVORITE_DISABLED = -19101;
        // お気に入り：所持制限が最大数に達している
        public const int ERROR_USER_FAVORITE_MAX = -19102;


        /////////////////////////////////////////////////////////
        // ユーザ系（ミュート）
        /////////////////////////////////////////////////////////
        // ミュートが登録されていない
        public const int ERROR_USER_MUTE_NOT_FOUND = -19200;
        // ミュートの解除条件を満たしていない
        public const int ERROR_USER_MUTE_RESCISSION = -19201;


        /////////////////////////////////////////////////////////
        // アイテム変更系
        /////////////////////////////////////////////////////////
        // アイテムの設定を保存する時に、アイテムの存在有無チェックで失敗
        public const int ERROR_ITEM_NOT_EXIST = -19700;


        /////////////////////////////////////////////////////////
        // アカウント系
        /////////////////////////////////////////////////////////
        // アカウント：利用停止中
        public const int ERROR_ACCOUNT_BANNED = -20000;
        // アクセストークン：存在しない／利用停止中
        public const int ERROR_ACCOUNT_TOKEN_DISABLE = -20001;
        // デバイスID：重複
        public const int ERROR_ACCOUNT_GUEST_UUID_DUPLICATE = -20002;
        // デバイスID：存在しない／利用停止中
        public const int ERROR_ACCOUNT_GUEST_UUID_DISABLE = -20003;
        // アカウント：強制ログアウト
        public const int ERROR_ACCOUNT_KICKED = -42003;


        /////////////////////////////////////////////////////////
        // 資金移動系
        /////////////////////////////////////////////////////////
        // 資金移動：ワールドで購入できない資金の送金を試みた
        public const int ERROR_TRANSFER_INSUFFICIENT = -21001;
        // 送金時の手数料が払えない
        public const int ERROR_TRANSFER_CAN_NOT_PAY_FEE = -21002;


        /////////////////////////////////////////////////////////
        // アイテム売買系
        /////////////////////////////////////////////////////////
        // アイテム売買：アイテムが見つからない
        public const int ERROR_SALES_NOT_FOUND = -22000;
        // アイテム売買：アイテムを販売したが、流通在庫数が足りない
        public const int ERROR_SALES_INSUFFICIENT = -22001;


        /////////////////////////////////////////////////////////
        // ポイント系
        /////////////////////////////////////////////////////////
        
        // ポイント：付与する際に最大値試算でエラー発生
        public const int ERROR_POINT_ADD = -22100;
        // ポイント：付与する際に対象の種別IDが見つからない
        public const int ERROR_POINT_NOT_FOUND = -22101;
        // ポイント：使用する際に保持数ステータスが不正
        public const int ERROR_POINT_USE = -22102;
        // ポイント：課金に対し、使用する際に保持数ステータスが不正
        public const int ERROR_POINT_PAYMENT_USE = -22103;
        // ポイント：更新全レコードに対し、更新無し
        public const int ERROR_POINT_NO_UPDATE = -22104;
        // ポイント：付与時にポイントが不足
        public const int ERROR_POINT_INSUFFICIENT = -22105;


        /////////////////////////////////////////////////////////
        // 課金系
        /////////////////////////////////////////////////////////
        // 課金に失敗（ストアAPIエラー含む）
        public const int ERROR_PAYMENT = -23000;


        /////////////////////////////////////////////////////////
        // MRS系
        /////////////////////////////////////////////////////////
        // MRS_ERROR
        public const int ERROR_MRS = -24000;
        

        /////////////////////////////////////////////////////////
        // ルーム系
        /////////////////////////////////////////////////////////
        // 指定IDのワールドが存在しない
        public const int ERROR_WORLD_NOT_FOUND = -25000;
        // 指定の条件でワールドにアクセスできない
        public const int ERROR_WORLD_CAN_NOT_ACCESS = -25001;
        // ワールド名が重複
        public const int ERROR_WORLD_DUPLICATE_NAME = -25002;
        // ルーム数の上限に達した
        public const int ERROR_WORLD_CAN_NOT_CREATE = -25003;
        // ルームの入室上限に達した
        public const int ERROR_WORLD_OVER_JOIN_NUM = -25004;
        // ルームに入室できない
        public const int ERROR_WORLD_CAN_NOT_JOIN = -25005;
        // ルームから退室できない
        public const int ERROR_WORLD_CAN_NOT_LEAVE = -25006;
        // ルームを削除できない
        public const int ERROR_WORLD_CAN_NOT_REMOVE = -25007;
        // ワールド権限が無い
        public const int ERROR_WORLD_PERMISSION = -25008;
        // 入場確認をしなかった
        public const int ERROR_WORLD_NEED_TICKET = -25009;
        // ワールドチケットに関わるパラメータに異常がある
        public const int ERROR_WORLD_TICKET_PARAMETER_ERROR = -25010;
        // サーバルーム、リージョン移動に失敗した
        public const int ERROR_PARALLEL_MOVE_ERROR = -25025;

        /////////////////////////////////////////////////////////
        // プロダクト系
        /////////////////////////////////////////////////////////
        // 運用SDK：指定のストアIDの商品は当サーバで取り扱い対象してない
        public const int ERROR_PRODUCT_SHOP_NOT_FOUND = -26000;
        // 運用SDK：アイテム取得時に指定アカウントが制限数に達している
        public const int ERROR_PRODUCT_SHOP_PURCHASE_LIMIT = -26001;
        // 申請された払い戻し情報がない
        public const int ERROR_PRODUCT_REQUEST_NOT_FOUND = -26002;
        // 申請された払い戻し情報が別アカウント紐付け
        public const int ERROR_PRODUCT_REQUEST_OTHER_CHARACTER = -26003;
        // レシートの検証失敗
        public const int ERROR_PRODUCT_REQUEST_RECEIPT_VERIFY = -26004;
        // レシートの改ざん検出（ハッシュ化したチェック不正）
        public const int ERROR_PRODUCT_REQUEST_RECEIPT_FRAUD = -26005;
        // 既に処理済みだがAPI取得は成功
        public const int ERROR_PRODUCT_REQUEST_COMPLETED = -26006;


        /////////////////////////////////////////////////////////
        // ニュース系
        /////////////////////////////////////////////////////////
        // 記事が見つからない
        public const int ERROR_NEWS_NOT_FOUND = -27000;


        /////////////////////////////////////////////////////////
        // チップ系
        /////////////////////////////////////////////////////////
        // 対象のチップアイテムが見つからない
        public const int ERROR_TIP_NOT_FOUND = -28000;
        // 対象のアイテムがチップではない
        public const int ERROR_TIP_NOT_TIP_ITEM = -28001;
        // ポイントが足りない
        public const int ERROR_TIP_NOT_ENOUGH_POINT = -28002;
        // そのアイテムを持っていない
        public const int ERROR_TIP_NOT_HAVE = -28003;
        // 対象キャラクターが見つからない
        public const int ERROR_TIP_TARGET_CHARACTER_NOT_FOUND = -28004;
        // 対象キャラクターは自分のものではない
        public const int ERROR_TIP_TARGET_CHARACTER_NOT_OWNER = -28005;
        // １分以内に３回同じアイテムを自分の他の所有キャラクターに購入した
        public const int ERROR_TIP_PURCHASE_COUNT_OVER = -28006;
        // 対象キャラクターにルーム情報がない
        public const int ERROR_TIP_TARGET_CHARACTER_NOT_ROOM_JOIN = -28007;
        // 対象キャラクターがアカウントBAN状態
        public const int ERROR_TIP_TARGET_CHARACTER_ACCOUNT_BAN = -28008;
        // チップが指定しているEFFECT_IDが異なる
        public const int ERROR_TIP_NOT_MATCH_BUY_ITEM_AND_USE_ITEM = -28009;


        /////////////////////////////////////////////////////////
        // キャラクター系
        /////////////////////////////////////////////////////////
        //指定のキャラクターUUIDが存在しない
        public const int ERROR_CHARACTER_NOT_FOUND = -30000;
        //指定のキャラが自分のキャラである
        public const int ERROR_CHARACTER_IS_MINE = -30001;

        /////////////////////////////////////////////////////////
        // ポイントランキング系
        /////////////////////////////////////////////////////////
        //指定の種別IDかつ、指定年月で
        public const int ERROR_POINT_RANKING_NOT_FOUND = -31000;
        //ランキングの開始日以前にアクセスした。
        public const int ERROR_POINT_RANKING_CAN_NOT_JOIN = -31001;

        /////////////////////////////////////////////////////////
        // 連携認証アカウント系
        /////////////////////////////////////////////////////////
        //連携認証アカウントが存在しない
        public const int ERROR_SOCIAL_LINK_ACCOUNT_NOT_FOUND = -32001;

        /////////////////////////////////////////////////////////
        // Link認証アカウント系
        /////////////////////////////////////////////////////////
        //Link認証アカウントが存在しない
        public const int ERROR_LINK_ACCOUNT_NOT_FOUND = -32003;
        //Link認証アカウントはすでに他のキャラクターに紐づいている
        public const int ERROR_LINK_ACCOUNT_LINKED = -32004;
        //引継ぎ作業はすでに直前のログイン情報で引継ぎ完了している
        public const int ERROR_LINK_ACCOUNT_CAN_NOT_TRANSFER = -32005;
        //Staticキャラクターが新規登録を行った
        public const int ERROR_LINK_ACCOUNT_CREDENTIAL_STATUS_ENTRY = -32006;
        //連携認証の有効期限切れ
        public const int ERROR_SOCIAL_LINK_EXPIRED = -32007;

        /////////////////////////////////////////////////////////
        // ダイレクトパスワードからの入室系
        /////////////////////////////////////////////////////////
        //ゲストユーザが直接入室できないワールドから入室しようとした
        //ACCOUNT_USER以上のみ直リン入室が可能　ゲストのみは直リン不可
        public const int ERROR_DIRECT_LINK_ALLOW_NOT_CHARACTOR      = -20003;
        //アクセスしたワールドは公開・非公開を含む検索可能なイベントではない
        public const int ERROR_DIRECT_LINK_ALLOW_NOT_EVENT          = -36004;
        //開催時刻を過ぎていない
        public const int ERROR_DIRECT_LINK_ALLOW_EVENT_OUTSIDE_HOURS= -36013;
        //終売指定したイベント
        public const int ERROR_DIRECT_LINK_ALLOW_END                = -36015;
        //出品停止になっている
        public const int ERROR_DIRECT_LINK_ALLOW_STOP               = -36023;


        /////////////////////////////////////////////////////////
        // ギミックコンテンツ申請系
        /////////////////////////////////////////////////////////
        //DB保存エラー：ギミック情報更新
        public const int ERROR_GIMMICK_CONTENT_UPDATE_FAILURED_WRITE_DB = -13000;
        //新規レコード登録エラー：ギミック情報更新
        public const int ERROR_GIMMICK_CONTENT_UPDATE_FAILURED_ADD_DB   = -13002;
        //画像URL未登録
        public const int ERROR_GIMMICK_CONTENT_UPDATE_NOT_URL           = -14000;
        //バイナリデータ未登録
        public const int ERROR_GIMMICK_CONTENT_UPDATE_NOT_BINARY        = -16000;
        //サーバに指定バイナリデータがない
        public const int ERROR_GIMMICK_CONTENT_UPDATE_FAILURED_BINARY   = -16002;
        //ギミックバリデーションエラー
        public const int ERROR_GIMMICK_CONTENT_UPDATE_FAILURED_BINARY_VALIDATION    = -16005;
        //サムネイルのURL参照不可
        public const int ERROR_GIMMICK_CONTENT_UPDATE_NOT_THUMBNAIL     = -17000;
        //サムネイルエラー：指定の画像がアップロード済みかチェックしたがアップされていなかった
        public const int ERROR_GIMMICK_CONTENT_UPDATE_FAILURED_THUMBNAIL_VALIDATION = -17001;
        //指定のワールドが未だ登録されていない
        public const int ERROR_GIMMICK_CONTENT_UPDATE_NOT_EXIST_WORLD   = -25000;
        //指定IDのワールドオーナー所属情報が存在しない
        public const int ERROR_GIMMICK_CONTENT_UPDATE_NOT_ORGANIZATION_MEMBER_INFO  = -37002;

        /////////////////////////////////////////////////////////
        //メール系
        /////////////////////////////////////////////////////////
        //メール送信失敗
        public const int ERROR_MAIL_SEND = -40000;

		/////////////////////////////////////////////////////////
        //券券利用系
        /////////////////////////////////////////////////////////
		//券券利用：券券コードが既に登録済み
        public const int ERROR_TICKET_CODE_REGISTERED = -35012;
		//券券利用：券券コードが既に使用されている
        public const int ERROR_TICKET_CODE_USED = -35013;
        //券券利用：期限切れ
        public const int ERROR_TICKET_CODE_TIMEOUT = -36013;

        /////////////////////////////////////////////////////////
        //PDF共有系
        /////////////////////////////////////////////////////////
        // 開始：既に別Cashertが共有を開始している
        public const int ERROR_SHARE_PDF_START_UPDATE = -62000;

        // 資料が見つからない
        public const int ERROR_SHARE_PDF_START_NOT_EXIST = -62001;

        //共有：共有を開始していない状態でPDF共有処理実行した
        public const int ERROR_SHARE_PDF_START_NOT_SHARE = -62002;

        //他人が共有を開始しているので終了できない
        public const int ERROR_SHARE_PDF_START_SHARED_BY_OTHERSE = -62003;
    }
}
