/* Stands in for the ffmpeg_extensions native library (an H.264 encoder/decoder plug-in) that
   004_Delta/src/ImageDistribution/FFmpeg.cs binds; only the members its callers (CastController, ViewingController,
   FFmpegUtils, FFmpegBenchmarkTest) use. Over Debian's libavcodec and libswscale: Encode scales the caller's RGBA
   pixels (a pinned Color32 array, width x height) to outwidth x outheight (rounded down to even, as the cast sizes
   are) and encodes them as H.264 at bitrate kbps; the frame's bytes (none while the encoder still holds them back)
   stay in the encoder for GetEncodedBytes/GetEncodedSize until the next Encode. Decode decodes one received frame;
   UpdateTexture2D writes the last decoded picture as RGBA into the caller's Color32 array of width x height.
   Built by stubs/Stubs.csproj with the system C compiler. */
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libavutil/opt.h>
#include <libswscale/swscale.h>

static const char *presets[] = { "ultrafast", "superfast", "veryfast", "faster", "fast", "medium", "slow", "slower",
                                 "veryslow", "placebo" };

typedef struct { int bitrate, framerate, gop_size, gop_bframe, thread_count, preset_rate, width, height; } Params;

typedef struct {
    Params params;
    AVCodecContext *ctx;
    struct SwsContext *sws;
    AVFrame *frame;
    AVPacket *pkt;
    int64_t pts;
    uint8_t *bytes;
    int size, capacity;
} Encoder;

typedef struct {
    AVCodecContext *ctx;
    struct SwsContext *sws;
    AVFrame *frame, *next;
    AVPacket *pkt;
    int decoded;
} Decoder;

void *CreateEncoder(void) { return calloc(1, sizeof(Encoder)); }

static void close_encoder(Encoder *e)
{
    avcodec_free_context(&e->ctx);
    av_frame_free(&e->frame);
    av_packet_free(&e->pkt);
}

void DeleteEncoder(Encoder *e)
{
    if (!e) return;
    close_encoder(e);
    sws_freeContext(e->sws);
    free(e->bytes);
    free(e);
}

static int open_encoder(Encoder *e, const Params *p)
{
    const AVCodec *codec = avcodec_find_encoder(AV_CODEC_ID_H264);
    close_encoder(e);
    e->params = *p;
    e->pts = 0;
    if (!codec || !(e->ctx = avcodec_alloc_context3(codec))) return -1;
    e->ctx->bit_rate = (int64_t)p->bitrate * 1000;
    e->ctx->width = p->width;
    e->ctx->height = p->height;
    e->ctx->time_base = (AVRational){ 1, p->framerate };
    e->ctx->framerate = (AVRational){ p->framerate, 1 };
    e->ctx->gop_size = p->gop_size;
    e->ctx->max_b_frames = p->gop_bframe;
    e->ctx->thread_count = p->thread_count;
    e->ctx->pix_fmt = AV_PIX_FMT_YUV420P;
    if (p->preset_rate >= 0 && p->preset_rate < 10) av_opt_set(e->ctx->priv_data, "preset", presets[p->preset_rate], 0);
    e->frame = av_frame_alloc();
    e->pkt = av_packet_alloc();
    e->frame->format = AV_PIX_FMT_YUV420P;
    e->frame->width = p->width;
    e->frame->height = p->height;
    if (avcodec_open2(e->ctx, codec, NULL) < 0 || av_frame_get_buffer(e->frame, 0) < 0) {
        close_encoder(e);
        return -1;
    }
    return 0;
}

void Encode(Encoder *e, int bitrate, int framerate, int gop_size, int gop_bframe, int thread_count, int preset_rate,
            int width, int height, const uint8_t *data, int outwidth, int outheight)
{
    Params p = { bitrate, framerate, gop_size, gop_bframe, thread_count, preset_rate, outwidth & ~1, outheight & ~1 };
    const uint8_t *src[1] = { data };
    int stride[1] = { width * 4 };
    e->size = 0;
    if (p.width <= 0 || p.height <= 0 || width <= 0 || height <= 0) return;
    if ((!e->ctx || memcmp(&p, &e->params, sizeof p)) && open_encoder(e, &p) < 0) return;
    e->sws = sws_getCachedContext(e->sws, width, height, AV_PIX_FMT_RGBA, p.width, p.height, AV_PIX_FMT_YUV420P,
                                  SWS_BILINEAR, NULL, NULL, NULL);
    if (!e->sws || av_frame_make_writable(e->frame) < 0) return;
    sws_scale(e->sws, src, stride, 0, height, e->frame->data, e->frame->linesize);
    e->frame->pts = e->pts++;
    if (avcodec_send_frame(e->ctx, e->frame) < 0) return;
    while (avcodec_receive_packet(e->ctx, e->pkt) == 0) {
        if (e->size + e->pkt->size > e->capacity) {
            e->capacity = e->size + e->pkt->size;
            e->bytes = realloc(e->bytes, e->capacity);
        }
        memcpy(e->bytes + e->size, e->pkt->data, e->pkt->size);
        e->size += e->pkt->size;
        av_packet_unref(e->pkt);
    }
}

uint8_t *GetEncodedBytes(Encoder *e) { return e->bytes; }
int GetEncodedSize(Encoder *e) { return e->size; }

void *CreateDecoder(void)
{
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_H264);
    Decoder *d = calloc(1, sizeof(Decoder));
    if (!codec || !(d->ctx = avcodec_alloc_context3(codec)) || avcodec_open2(d->ctx, codec, NULL) < 0) {
        avcodec_free_context(&d->ctx);
        free(d);
        return NULL;
    }
    d->frame = av_frame_alloc();
    d->next = av_frame_alloc();
    d->pkt = av_packet_alloc();
    return d;
}

void *DeleteDecoder(Decoder *d)
{
    if (!d) return NULL;
    avcodec_free_context(&d->ctx);
    av_frame_free(&d->frame);
    av_frame_free(&d->next);
    av_packet_free(&d->pkt);
    sws_freeContext(d->sws);
    free(d);
    return NULL;
}

void Decode(Decoder *d, uint8_t *data, int size, int width, int height)
{
    d->pkt->data = data;
    d->pkt->size = size;
    if (avcodec_send_packet(d->ctx, d->pkt) < 0) return;
    while (avcodec_receive_frame(d->ctx, d->next) == 0) {   /* d->frame keeps the last picture */
        av_frame_unref(d->frame);
        av_frame_move_ref(d->frame, d->next);
        d->decoded = 1;
    }
}

void UpdateTexture2D(Decoder *d, uint8_t *pixel, int width, int height)
{
    uint8_t *dst[1] = { pixel };
    int stride[1] = { width * 4 };
    if (!d->decoded) return;
    d->sws = sws_getCachedContext(d->sws, d->frame->width, d->frame->height, d->frame->format, width, height,
                                  AV_PIX_FMT_RGBA, SWS_BILINEAR, NULL, NULL, NULL);
    if (d->sws) sws_scale(d->sws, (const uint8_t *const *)d->frame->data, d->frame->linesize, 0, d->frame->height, dst, stride);
}
