/* Stands in for the aec3 native library (an echo canceller with noise suppression and voice detection behind a
   C interface) that 004_Delta/src/aec3.cs binds. Plain: no echo is cancelled and no noise suppressed; the
   microphone frame given last is what aec3_process hands back, the metrics are those of a canceller that removed
   nothing, and every frame counts as voice. Built by stubs/Stubs.csproj with the system C compiler. */
#include <string.h>

#define MAX_SAMPLES 8192

static short rec[MAX_SAMPLES];
static int rec_num;

void aec3_init(int ns_level, int loopback_cancel, int use_vad) { rec_num = 0; }
void aec3_debug_print(void) { }
void aec3_enable_debug_recording(void) { }
void aec3_update_ref_frame(const short *buffer, int num) { }

void aec3_update_rec_frame(const short *buffer, int num)
{
    rec_num = num < MAX_SAMPLES ? num : MAX_SAMPLES;
    memcpy(rec, buffer, rec_num * sizeof(short));
}

void aec3_process(int delay_ms, short *buffer, int num, int use_ns)
{
    int n = num < rec_num ? num : rec_num;
    memcpy(buffer, rec, n * sizeof(short));
    memset(buffer + n, 0, (num - n) * sizeof(short));
}

double aec3_get_metrics_echo_return_loss(void) { return 0; }
double aec3_get_metrics_echo_return_loss_enhancement(void) { return 0; }
int aec3_get_metrics_delay_ms(void) { return 0; }
int aec3_get_noise_suppressor_diff(void) { return 0; }
float aec3_get_voice_probability(void) { return 1.0f; }
void aec3_notify_key_pressed(int pressed) { }
float aec3_get_loopback_device_level(void) { return 0; }
int aec3_get_loopback_buffer_used(void) { return 0; }
