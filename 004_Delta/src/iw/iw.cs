/*
 * Declares message records as plain classes, each with public fields and two constructors. The
 * parameterless constructor leaves numbers at zero and sets array or string fields to empty. The
 * other constructor assigns every field from its arguments. Arrays and strings are copied into
 * fresh instances, so later writes to the caller's buffer never reach the stored record. The
 * classes do not call one another, share no state and need no call order, and no constructor
 * checks ranges or validates values.
 */
using System;

namespace iw
{
    /// <summary>
    /// [内部使用] 实体位置
    /// </summary>
    public class entity_position_t
    {
        public ulong server_entity_id;
        public int x;
        public int y;
        public int z;
        /// <summary>
        /// Leaves server_entity_id and the three coordinates at 0, for callers that fill the public
        /// fields afterwards.
        /// </summary>
        public entity_position_t()
        {
        }

        /// <summary>
        /// Stores the id and the integer coordinates exactly as given, with no range check, so
        /// negative values are kept.
        /// </summary>
        public entity_position_t(ulong server_entity_id, int x, int y, int z)
        {
            this.server_entity_id = server_entity_id;
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }


    /// <summary>
    /// [内部使用] 家族的Mixing服务器地址
    /// </summary>
    public class MixingAddr
    {
        /// <summary>
        /// The parameterless constructor sets this to the empty string, so a default instance does
        /// not start with null here.
        /// </summary>
        public string ip;
        public ushort port;
        public MixingAddr()
        {
            this.ip = "";
        }

        /// <summary>
        /// String.Copy returns a new string instance with the same characters. A null ip makes
        /// String.Copy throw ArgumentNullException, so no object is returned.
        /// </summary>
        public MixingAddr(string ip, ushort port)
        {
            this.ip = String.Copy(ip);
            this.port = port;
        }
    }


    /// <summary>
    /// [内部使用] 家族的Mixing服务器断点
    /// </summary>
    public class guild_mixing_t
    {
        public ushort addr_port;
        public guild_mixing_t()
        {
        }

        /// <summary>
        /// Only a port is stored here, with no host string as in MixingAddr. The parameterless
        /// constructor leaves it at 0.
        /// </summary>
        public guild_mixing_t(ushort addr_port)
        {
            this.addr_port = addr_port;
        }
    }


    /// <summary>
    /// [内部使用] mixing地址文件列表
    /// </summary>
    public class mixing_addr_t
    {
        public ushort[] list;
        public mixing_addr_t()
        {
            // Starts as an empty array rather than null, so reading list.Length on a default
            // instance gives 0 instead of throwing.
            this.list = new ushort[0];
        }

        public mixing_addr_t(ushort[] list)
        {
            // Allocates a new array of the same length and copies it element by element, so the
            // record owns its buffer. For an argument {7, 9} the new array holds {7, 9}, and later
            // edits to the argument are not seen. A null list throws NullReferenceException on
            // Length.
            this.list = new ushort[list.Length];
            // The UInt32 counter is compared with the int Length by widening both to long, so the
            // loop ends correctly for any array length, including 0.
            for (UInt32 i1 = 0; i1 < list.Length; i1++)
                this.list[i1] = list[i1];
        }
    }


    /// <summary>
    /// [内部使用] 更新服务器的地图块后，通知给本断点的在线用户列表
    /// </summary>
    public class map_update_t
    {
        public byte[] ftsv_index;
        public map_update_t()
        {
            // Uses the same empty-array default as mixing_addr_t, so Length is 0 on a fresh
            // instance.
            this.ftsv_index = new byte[0];
        }

        public map_update_t(byte[] ftsv_index)
        {
            // Copies byte by byte into a buffer of equal length. An empty argument yields an empty
            // array, and the loop body never runs.
            this.ftsv_index = new byte[ftsv_index.Length];
            for (UInt32 i1 = 0; i1 < ftsv_index.Length; i1++)
                this.ftsv_index[i1] = ftsv_index[i1];
        }
    }


    /// <summary>
    /// 向实体附近发包（含实体自身）
    /// </summary>
    public class entity_nearcast_pos_t
    {
        public ulong server_entity_id;
        public int x;
        public int y;
        public int z;
        public ushort offset;
        public float pf;
        public byte broadcast;
        public byte[] data;
        public entity_nearcast_pos_t()
        {
            // Only data needs initializing. The numeric fields, including offset, pf and
            // broadcast, keep their default value of 0.
            this.data = new byte[0];
        }

        /// <summary>
        /// The scalar fields are assigned before data is copied. A null data argument therefore
        /// throws only after they are set, and the object is never returned.
        /// </summary>
        public entity_nearcast_pos_t(ulong server_entity_id, int x, int y, int z, ushort offset, float pf, byte broadcast, byte[] data)
        {
            this.server_entity_id = server_entity_id;
            this.x = x;
            this.y = y;
            this.z = z;
            this.offset = offset;
            this.pf = pf;
            this.broadcast = broadcast;
            // A 3-byte payload produces a new 3-byte array holding the same bytes, so the caller
            // can reuse its buffer afterwards without changing this record.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 向实体附近发包（含实体自身）
    /// </summary>
    public class entity_nearcast_t
    {
        /// <summary>
        /// Carries the same id, offset, pf, broadcast and data fields as entity_nearcast_pos_t,
        /// without the x, y and z coordinates.
        /// </summary>
        public ulong server_entity_id;
        public ushort offset;
        public float pf;
        public byte broadcast;
        public byte[] data;
        public entity_nearcast_t()
        {
            this.data = new byte[0];
        }

        public entity_nearcast_t(ulong server_entity_id, ushort offset, float pf, byte broadcast, byte[] data)
        {
            this.server_entity_id = server_entity_id;
            this.offset = offset;
            this.pf = pf;
            this.broadcast = broadcast;
            // Copies data the same way as the positioned variant, and a null data throws
            // NullReferenceException.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// 向指定用户发包
    /// </summary>
    public class user_unicast_t
    {
        /// <summary>
        /// This record addresses a user by to_user_id. entity_unicast_t has the same layout but
        /// addresses an entity by to_entity_id.
        /// </summary>
        public ulong to_user_id;
        public ushort offset;
        public byte[] data;
        public user_unicast_t()
        {
            this.data = new byte[0];
        }

        public user_unicast_t(ulong to_user_id, ushort offset, byte[] data)
        {
            this.to_user_id = to_user_id;
            this.offset = offset;
            // Copies the payload into a new array, so the record keeps its own bytes even if the
            // caller edits the original.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 向指定实体发包
    /// </summary>
    public class entity_unicast_t
    {
        public ulong to_entity_id;
        public ushort offset;
        public byte[] data;
        public entity_unicast_t()
        {
            this.data = new byte[0];
        }

        public entity_unicast_t(ulong to_entity_id, ushort offset, byte[] data)
        {
            this.to_entity_id = to_entity_id;
            this.offset = offset;
            // Element-by-element copy, as in user_unicast_t. An empty payload gives an empty
            // array.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// 收到单播包后，向接收者返回单播包的数据结构
    /// </summary>
    public class unicast_result_t
    {
        /// <summary>
        /// Carries both a sender user id and a sender entity id. Each stays 0 when the
        /// parameterless constructor is used.
        /// </summary>
        public ulong from_user_id;
        public ulong from_entity_id;
        public ushort offset;
        public byte[] data;
        public unicast_result_t()
        {
            this.data = new byte[0];
        }

        public unicast_result_t(ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data)
        {
            this.from_user_id = from_user_id;
            this.from_entity_id = from_entity_id;
            this.offset = offset;
            // data is copied last, after the ids and offset are assigned.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 创建实体
    /// </summary>
    public class entity_create_t
    {
        /// <summary>
        /// Stored as given, with no check against zero or negative values.
        /// </summary>
        public float lifetime;
        public int x;
        public int y;
        public int z;
        public byte[] data;
        /// <summary>
        /// Kept separately from data, and the constructor never compares it with data.Length. A
        /// 10-byte data with max_len 4 is stored unchanged.
        /// </summary>
        public ushort max_len;
        public byte option;
        public entity_create_t()
        {
            this.data = new byte[0];
        }

        public entity_create_t(float lifetime, int x, int y, int z, byte[] data, ushort max_len, byte option)
        {
            this.lifetime = lifetime;
            this.x = x;
            this.y = y;
            this.z = z;
            // data is copied before max_len and option are assigned. A null data therefore throws
            // while those two fields are still 0.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
            this.max_len = max_len;
            this.option = option;
        }
    }


    /// <summary>
    /// 创建实体的结果
    /// </summary>
    public class entity_create_result_t
    {
        public ulong server_entity_id;
        public double create_time;
        public ushort max_len;
        public entity_create_result_t()
        {
        }

        /// <summary>
        /// All three values are stored without validation. create_time keeps double precision,
        /// unlike the float lifetime in entity_create_t.
        /// </summary>
        public entity_create_result_t(ulong server_entity_id, double create_time, ushort max_len)
        {
            this.server_entity_id = server_entity_id;
            this.create_time = create_time;
            this.max_len = max_len;
        }
    }


    /// <summary>
    /// [内部使用] 删除自己的实体
    /// </summary>
    public class entity_remove_t
    {
        /// <summary>
        /// Holds only the entity id. entity_remove_notify_t below has the same single field but is
        /// a distinct type.
        /// </summary>
        public ulong server_entity_id;
        public entity_remove_t()
        {
        }

        public entity_remove_t(ulong server_entity_id)
        {
            this.server_entity_id = server_entity_id;
        }
    }


    /// <summary>
    /// [内部使用] 实体被删除的通知
    /// </summary>
    public class entity_remove_notify_t
    {
        public ulong server_entity_id;
        public entity_remove_notify_t()
        {
        }

        public entity_remove_notify_t(ulong server_entity_id)
        {
            this.server_entity_id = server_entity_id;
        }
    }


    /// <summary>
    /// 退出断点到大服务器
    /// </summary>
    public class leave_t
    {
        /// <summary>
        /// This is a raw byte rather than a bool, so any value from 0 to 255 is stored as given.
        /// </summary>
        public byte disconnect;
        public leave_t()
        {
        }

        public leave_t(byte disconnect)
        {
            this.disconnect = disconnect;
        }
    }


    /// <summary>
    /// [内部使用] 公开自己的实体
    /// </summary>
    public class entity_set_holder_t
    {
        /// <summary>
        /// Has the same single-id layout as entity_release_holder_t; only the type tells the two
        /// records apart.
        /// </summary>
        public ulong server_entity_id;
        public entity_set_holder_t()
        {
        }

        public entity_set_holder_t(ulong server_entity_id)
        {
            this.server_entity_id = server_entity_id;
        }
    }


    /// <summary>
    /// [内部使用] 暗开自己的实体
    /// </summary>
    public class entity_release_holder_t
    {
        public ulong server_entity_id;
        public entity_release_holder_t()
        {
        }

        public entity_release_holder_t(ulong server_entity_id)
        {
            this.server_entity_id = server_entity_id;
        }
    }


    /// <summary>
    /// [内部使用] 实体的持有者发生变化（公开、暗开）的通知
    /// </summary>
    public class entity_holder_t
    {
        public ulong server_entity_id;
        /// <summary>
        /// Defaults to 0 like the entity id, and the constructor stores it without checks.
        /// </summary>
        public ulong holder_id;
        public entity_holder_t()
        {
        }

        public entity_holder_t(ulong server_entity_id, ulong holder_id)
        {
            this.server_entity_id = server_entity_id;
            this.holder_id = holder_id;
        }
    }


    /// <summary>
    /// [内部使用] 平台ping玩家断点的包
    /// </summary>
    public class ping_t
    {
        /// <summary>
        /// send_time is a float, which pong_t carries back next to a double server_time.
        /// </summary>
        public float send_time;
        public ping_t()
        {
        }

        public ping_t(float send_time)
        {
            this.send_time = send_time;
        }
    }


    /// <summary>
    /// [内部使用] 玩家断点回复平台ping包
    /// </summary>
    public class pong_t
    {
        public float send_time;
        public double server_time;
        public pong_t()
        {
        }

        /// <summary>
        /// Both values are stored as passed. send_time stays float and server_time stays double,
        /// with no conversion between them.
        /// </summary>
        public pong_t(float send_time, double server_time)
        {
            this.send_time = send_time;
            this.server_time = server_time;
        }
    }


    /// <summary>
    /// [内部使用] 向服务器查询实体是否存在
    /// </summary>
    public class entity_query_t
    {
        /// <summary>
        /// A single id and nothing else. The default instance carries 0.
        /// </summary>
        public ulong server_entity_id;
        public entity_query_t()
        {
        }

        public entity_query_t(ulong server_entity_id)
        {
            this.server_entity_id = server_entity_id;
        }
    }


    /// <summary>
    /// [内部使用] 根据uuid查询实体信息
    /// </summary>
    public class uuid_query_t
    {
        /// <summary>
        /// A single ulong, stored unchanged by the second constructor.
        /// </summary>
        public ulong uuid;
        public uuid_query_t()
        {
        }

        public uuid_query_t(ulong uuid)
        {
            this.uuid = uuid;
        }
    }


    /// <summary>
    /// [内部使用] 查询实体状态的结果
    /// </summary>
    public class entity_query_result_t
    {
        public ulong server_entity_id;
        public ulong uuid;
        public ulong holder_id;
        /// <summary>
        /// entity_type is a signed int, unlike the unsigned ulong ids beside it, so negative values
        /// are representable.
        /// </summary>
        public int entity_type;
        public byte[] data;
        public entity_query_result_t()
        {
            this.data = new byte[0];
        }

        public entity_query_result_t(ulong server_entity_id, ulong uuid, ulong holder_id, int entity_type, byte[] data)
        {
            this.server_entity_id = server_entity_id;
            this.uuid = uuid;
            this.holder_id = holder_id;
            this.entity_type = entity_type;
            // data is copied after the ids and entity_type are assigned, so the record owns its
            // own byte buffer.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 把系统消息月报个所有玩家
    /// </summary>
    public class sys_msg_t
    {
        /// <summary>
        /// type is a ushort here and in world_message_t, but a byte in the chat records further
        /// down.
        /// </summary>
        public ushort type;
        public byte[] data;
        public sys_msg_t()
        {
            this.data = new byte[0];
        }

        public sys_msg_t(ushort type, byte[] data)
        {
            this.type = type;
            // A new array is filled byte by byte. A null data throws after type has been set.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 私聊请求
    /// </summary>
    public class pchat_request_t
    {
        public ulong userid;
        public pchat_request_t()
        {
        }

        public pchat_request_t(ulong userid)
        {
            // Stores the user id unchanged. The parameterless constructor leaves it at 0.
            this.userid = userid;
        }
    }


    /// <summary>
    /// [内部使用] 私聊询问
    /// </summary>
    public class pchat_ask_t
    {
        public ulong userid;
        public pchat_ask_t()
        {
        }

        public pchat_ask_t(ulong userid)
        {
            this.userid = userid;
        }
    }


    /// <summary>
    /// [内部使用] 私聊询问回复
    /// </summary>
    public class pchat_ask_result_t
    {
        /// <summary>
        /// Holds a ResultCode stored as given, next to the caller and self user ids.
        /// </summary>
        public ResultCode result_code;
        public ulong caller_userid;
        public ulong self_userid;
        public pchat_ask_result_t()
        {
        }

        public pchat_ask_result_t(ResultCode result_code, ulong caller_userid, ulong self_userid)
        {
            this.result_code = result_code;
            this.caller_userid = caller_userid;
            this.self_userid = self_userid;
        }
    }


    /// <summary>
    /// [内部使用] 私聊请求结果回复
    /// </summary>
    public class pchat_request_result_t
    {
        public ushort addr_port;
        public pchat_request_result_t()
        {
        }

        public pchat_request_result_t(ushort addr_port)
        {
            // Only a port is carried, in the same shape as guild_mixing_t.
            this.addr_port = addr_port;
        }
    }


    /// <summary>
    /// [内部使用] 发送聊天
    /// </summary>
    public class tchat_t
    {
        /// <summary>
        /// A byte type paired with a copied payload. The default instance has type 0 and an empty
        /// data array.
        /// </summary>
        public byte type;
        public byte[] data;
        public tchat_t()
        {
            this.data = new byte[0];
        }

        public tchat_t(byte type, byte[] data)
        {
            this.type = type;
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 悄悄话
    /// </summary>
    public class whisper_t
    {
        public ulong userid;
        public byte[] data;
        public whisper_t()
        {
            this.data = new byte[0];
        }

        public whisper_t(ulong userid, byte[] data)
        {
            this.userid = userid;
            // The target user id is set first, then the payload is copied into a new array.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 接收聊天
    /// </summary>
    public class tchat_result_t
    {
        /// <summary>
        /// Adds the sender's user_id to the same type and data pair used by tchat_t.
        /// </summary>
        public ulong user_id;
        public byte type;
        public byte[] data;
        public tchat_result_t()
        {
            this.data = new byte[0];
        }

        public tchat_result_t(ulong user_id, byte type, byte[] data)
        {
            this.user_id = user_id;
            this.type = type;
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 动态发言频率协议
    /// </summary>
    public class tchat_limit_t
    {
        public byte type;
        /// <summary>
        /// period and times are bytes, so each ranges from 0 to 255.
        /// </summary>
        public byte period;
        public byte times;
        public tchat_limit_t()
        {
        }

        /// <summary>
        /// Values are stored without checks, so a period or times of 0 is accepted.
        /// </summary>
        public tchat_limit_t(byte type, byte period, byte times)
        {
            this.type = type;
            this.period = period;
            this.times = times;
        }
    }


    /// <summary>
    /// [内部使用] 获取流水号的结果
    /// </summary>
    public class get_serial_number_result_t
    {
        public ulong serial_number;
        public get_serial_number_result_t()
        {
        }

        /// <summary>
        /// Stores the serial number unchanged. The default instance holds 0.
        /// </summary>
        public get_serial_number_result_t(ulong serial_number)
        {
            this.serial_number = serial_number;
        }
    }


    /// <summary>
    /// [内部使用] 世界服务器公告
    /// world_message
    /// </summary>
    public class world_message_t
    {
        public ushort type;
        public byte[] data;
        public world_message_t()
        {
            this.data = new byte[0];
        }

        public world_message_t(ushort type, byte[] data)
        {
            this.type = type;
            // Copies the payload the same way as sys_msg_t, which has the identical ushort type
            // and data layout.
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }


    /// <summary>
    /// [内部使用] 客户端发送聊天请求
    /// </summary>
    public class text_chat_t
    {
        public byte type;
        public byte[] data;
        /// <summary>
        /// This byte flag is stored as given, and the constructor does not restrict it to 0 or 1.
        /// </summary>
        public byte is_send_all_parallel_world;
        public text_chat_t()
        {
            this.data = new byte[0];
        }

        public text_chat_t(byte type, byte[] data, byte is_send_all_parallel_world)
        {
            this.type = type;
            this.data = new byte[data.Length];
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
            // data is copied before this flag is assigned. A null data therefore throws while the
            // flag is still 0.
            this.is_send_all_parallel_world = is_send_all_parallel_world;
        }
    }


    /// <summary>
    /// [内部使用] 世界频道聊天包
    /// </summary>
    public class text_chat_event_all_t
    {
        public byte type;
        public byte[] data;
        public text_chat_event_all_t()
        {
            this.data = new byte[0];
        }

        public text_chat_event_all_t(byte type, byte[] data)
        {
            this.type = type;
            this.data = new byte[data.Length];
            // The last record uses the same copy loop, so a null data throws
            // NullReferenceException after type has been set.
            for (UInt32 i1 = 0; i1 < data.Length; i1++)
                this.data[i1] = data[i1];
        }
    }
}
