namespace iw {
#if UNITY_64
public class join_t
#else
public struct join_t
#endif
{
	public ulong	world_id;
	public ulong	user_id;
	public ulong	access_key;
	public ushort	sync_offset;
	public ushort	max_len;
#if UNITY_64
	public join_t() {
	}
#else
#endif
	public join_t(	ulong	world_id
	,	ulong	user_id
	,	ulong	access_key
	,	ushort	sync_offset
	,	ushort	max_len
	) {
		this.world_id = world_id;
		this.user_id = user_id;
		this.access_key = access_key;
		this.sync_offset = sync_offset;
		this.max_len = max_len;
	}
};

#if UNITY_64
public class join_result_t
#else
public struct join_result_t
#endif
{
	public ResultCode	result_code;
	public ulong	entity_id;
#if UNITY_64
	public join_result_t() {
	}
#else
#endif
	public join_result_t(	ResultCode	result_code
	,	ulong	entity_id
	) {
		this.result_code = result_code;
		this.entity_id = entity_id;
	}
};

#if UNITY_64
public class entity_update_t
#else
public struct entity_update_t
#endif
{
	public ulong	server_entity_id;
	public ushort	offset;
	public byte[]	data;
	
#if UNITY_64
	public entity_update_t() {
		data = new byte[0];
	}
#else
#endif
	
	public entity_update_t(	ulong server_entity_id
							,	ushort offset
							,	byte[] data) {
		this.server_entity_id = server_entity_id;
		this.offset = offset;
		this.data = new byte[data.Length];
		for(uint i=0; i<data.Length; i++) {
			this.data[i] = data[i];
		}
		
	}
};
} // namespace iw
