/*
 * Holds one row of mst_avatar_preset_face for SQLite4Unity3d. The Table attribute selects the
 * table and Column maps id to mst_avatar_preset_face_id; the other properties map by their own
 * names. A row is one face preset for a gender: int shape values for the chin, cheeks, eyebrows,
 * eyes, nose, mouth and lips, then avatar part IDs for cheek, face paint, eye shadow, lip, pupil,
 * hair and their colours, with the hair colour given as a palette ID. Shape values and part IDs
 * are both plain ints, and only the mst_avatar_parts_ prefix tells the references apart. The start
 * and end dates stay unparsed strings.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// アバタープリセット設定データのレコード部分
    /// </summary>
    [Table("mst_avatar_preset_face")]
    public class AvatarPresetFaceRecord : IMasterDataRecord
    {
        /// <summary>ユニークID</summary>
        [Column("mst_avatar_preset_face_id")]
        public int id { get; set; }
        /// <summary>性別</summary>
	    public int gender { get; set; }
        /// <summary>サムネイル名</summary>
	    public string thumbnail_name { get; set; }
        /// <summary>あご下サイズ</summary>
	    public int lower_chin_size { get; set; }
        /// <summary>あごサイズ</summary>
	    public int chin_size { get; set; }
        /// <summary>あご位置</summary>
	    public int chin_position { get; set; }
        /// <summary>頬膨らみ</summary>
	    public int cheek_bulge { get; set; }
        /// <summary>あご下出っ張り</summary>
	    public int lower_chin_protrusion { get; set; }
        /// <summary>あご下割れ首</summary>
	    public int lower_chin_cracking { get; set; }
        /// <summary>眉高さ</summary>
	    public int eyebrow_height { get; set; }
        /// <summary>眉長さ</summary>
	    public int eyebrow_length { get; set; }
        /// <summary>眉太さ</summary>
	    public int eyebrow_thickness { get; set; }
        /// <summary>眉間</summary>
	    public int between_the_eyebrows { get; set; }
        /// <summary>眉角度</summary>
	    public int eyebrow_angle { get; set; }
        /// <summary>目の位置</summary>
	    public int eye_position { get; set; }
        /// <summary>目サイズ</summary>
	    public int eye_size { get; set; }
        /// <summary>目間</summary>
	    public int between_eyes { get; set; }
        /// <summary>目の縦幅</summary>
	    public int eye_vertical_length { get; set; }
        /// <summary>目の横幅</summary>
	    public int eye_horizontal_length { get; set; }
        /// <summary>目頭</summary>
	    public int inner_corners_of_eyes { get; set; }
        /// <summary>まぶたの高さ</summary>
	    public int eyelids_height { get; set; }
        /// <summary>まつ毛太さ</summary>
	    public int eyelash_thickness { get; set; }
        /// <summary>目尻</summary>
	    public int eye_corner { get; set; }
        /// <summary>瞳の大きさ</summary>
	    public int pupil_size { get; set; }
        /// <summary>鼻位置</summary>
	    public int nose_position { get; set; }
        /// <summary>鼻の高さ</summary>
	    public int nose_height { get; set; }
        /// <summary>鼻の幅</summary>
	    public int width_of_nose { get; set; }
        /// <summary>鼻の長さ</summary>
	    public int nose_length { get; set; }
        /// <summary>鼻先角度</summary>
	    public int nose_tip_angle { get; set; }
        /// <summary>鼻先大きさ</summary>
	    public int nose_tip_size { get; set; }
        /// <summary>口の位置</summary>
	    public int mouth_position { get; set; }
        /// <summary>口の出っ張り</summary>
	    public int mouth_protrusion { get; set; }
        /// <summary>唇の長さ</summary>
	    public int lip_length { get; set; }
        /// <summary>唇の太さ</summary>
	    public int lip_thickness { get; set; }
        /// <summary>口角</summary>
	    public int mouth_corner { get; set; }
        /// <summary>アバターパーツID(頬)</summary>
	    public int mst_avatar_parts_cheek_id { get; set; }
        /// <summary>アバターパーツID(頬色)</summary>
	    public int mst_avatar_parts_cheek_color_id { get; set; }
        /// <summary>アバターパーツID(フェイスペイント)</summary>
	    public int mst_avatar_parts_face_paint_id { get; set; }
        /// <summary>アバターパーツID(アイシャドウ)</summary>
	    public int mst_avatar_parts_eye_shadow_id { get; set; }
        /// <summary>アバターパーツID(アイシャドウ色)</summary>
	    public int mst_avatar_parts_eye_shadow_color_id { get; set; }
        /// <summary>アバターパーツID(口紅)</summary>
	    public int mst_avatar_parts_lip_id { get; set; }
        /// <summary>アバターパーツID(口紅色)</summary>
	    public int mst_avatar_parts_lip_color_id { get; set; }
        /// <summary>アバターパーツID(まつ毛色)</summary>
	    public int mst_avatar_parts_eyelash_color_id { get; set; }
        /// <summary>アバターパーツID(眉色)</summary>
	    public int mst_avatar_parts_eyebrow_color_id { get; set; }
        /// <summary>アバターパーツID(瞳)</summary>
	    public int mst_avatar_parts_pupil_id { get; set; }
        /// <summary>アバターパーツID(瞳色)</summary>
	    public int mst_avatar_parts_pupil_color_id { get; set; }
        /// <summary>アバターパーツID(髪)</summary>
	    public int mst_avatar_parts_hair_id { get; set; }
        /// <summary>アバターパーツID(髪色)</summary>
	    public int mst_avatar_parts_hair_color_palette_id { get; set; }
        /// <summary>配信開始日</summary>
	    public string public_started { get; set; }
        /// <summary>配信終了日</summary>
	    public string public_ended { get; set; }

        /// <summary>
        /// 文字列化したデータを返却
        /// </summary>
        /// <returns>レコード情報</returns>
        public string RecordString()
        {
            // Joins a hand-written label and a value for each entry into one line. Because the
            // labels are literal text and not taken from the property names, renaming a property
            // does not change its label, and a new property shows up only once a label and value
            // are added here. Int values print as plain digits such as 3 or -2, and null strings
            // print as empty text.
            return "id: " + this.id.ToString() +
                " gender: " + this.gender.ToString() +
                " thumbnail_name: " + this.thumbnail_name +
                " lower_chin_size: " + this.lower_chin_size.ToString() +
                " chin_size: " + this.chin_size.ToString() +
                " chin_position: " + this.chin_position.ToString() +
                " cheek_bulge: " + this.cheek_bulge.ToString() +
                " lower_chin_protrusion: " + this.lower_chin_protrusion.ToString() +
                " lower_chin_cracking: " + this.lower_chin_cracking.ToString() +
                " eyebrow_height: " + this.eyebrow_height.ToString() +
                " eyebrow_length: " + this.eyebrow_length.ToString() +
                " eyebrow_thickness: " + this.eyebrow_thickness.ToString() +
                " between_the_eyebrows: " + this.between_the_eyebrows.ToString() +
                " eyebrow_angle: " + this.eyebrow_angle.ToString() +
                " eye_position: " + this.eye_position.ToString() +
                " eye_size: " + this.eye_size.ToString() +
                " between_eyes: " + this.between_eyes.ToString() +
                " eye_vertical_height: " + this.eye_vertical_length.ToString() +
                " eye_horizontal_width: " + this.eye_horizontal_length.ToString() +
                " inner_corners_of_eyes: " + this.inner_corners_of_eyes.ToString() +
                " eyelids_height: " + this.eyelids_height.ToString() +
                " eyelash_thickness: " + this.eyelash_thickness.ToString() +
                " eye_corner: " + this.eye_corner.ToString() +
                " nose_position: " + this.nose_position.ToString() +
                " nose_height: " + this.nose_height.ToString() +
                " width_of_nose: " + this.width_of_nose.ToString() +
                " nose_length: " + this.nose_length.ToString() +
                " nose_tip_angle: " + this.nose_tip_angle.ToString() +
                " nose_tip_size: " + this.nose_tip_size.ToString() +
                " mouth_position: " + this.mouth_position.ToString() +
                " mouth_protrusion: " + this.mouth_protrusion.ToString() +
                " lip_length: " + this.lip_length.ToString() +
                " lip_thickness: " + this.lip_thickness.ToString() +
                " mouth_corner: " + this.mouth_corner.ToString() +
                " mst_avatar_parts_cheek_id: " + this.mst_avatar_parts_cheek_id.ToString() +
                " mst_avatar_parts_cheek_color_id: " + this.mst_avatar_parts_cheek_color_id.ToString() +
                " mst_avatar_parts_face_paint_id: " + this.mst_avatar_parts_face_paint_id.ToString() +
                " mst_avatar_parts_eye_shadow_id: " + this.mst_avatar_parts_eye_shadow_id.ToString() +
                " mst_avatar_parts_eye_shadow_color_id: " + this.mst_avatar_parts_eye_shadow_color_id.ToString() +
                " mst_avatar_parts_lip_id: " + this.mst_avatar_parts_lip_id.ToString() +
                " mst_avatar_parts_lip_color_id: " + this.mst_avatar_parts_lip_color_id.ToString() +
                " mst_avatar_parts_eyelash_color_id: " + this.mst_avatar_parts_eyelash_color_id.ToString() +
                " mst_avatar_parts_eyebrow_color_id: " + this.mst_avatar_parts_eyebrow_color_id.ToString() +
                " mst_avatar_parts_pupil_id: " + this.mst_avatar_parts_pupil_id.ToString() +
                " mst_avatar_parts_pupil_color_id: " + this.mst_avatar_parts_pupil_color_id.ToString() +
                " mst_avatar_parts_hair_id: " + this.mst_avatar_parts_hair_id.ToString() +
                " mst_avatar_parts_hair_color_palette_id: " + this.mst_avatar_parts_hair_color_palette_id.ToString() +
                " public_started: " + this.public_started +
                " public_ended: " + this.public_ended;
        }
    }
}
