/*
 * Stand-in for the maker's native decoder (720p\pririrex_native.dll, 1080p\pririrex_native.dll),
 * which ships with the camera driver: it decodes H.264 with Debian's libavcodec into I420. It
 * feeds no virtual camera, so the default-image, preview and flip switches are only kept as state.
 */
#include <stdint.h>
#include <string.h>
#include <libavcodec/avcodec.h>

static AVCodecContext *ctx;
static AVPacket *pkt;
static AVFrame *frame;
static int use_default_image, generate_preview = 1, flip;

int native_dll_loaded(void) { return 1; }

int native_init_h264_decoder(void)
{
    if (ctx) return 1;
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_H264);
    if (!codec) return 0;
    ctx = avcodec_alloc_context3(codec);
    ctx->thread_count = 1; /* a picture out for each access unit in */
    ctx->flags |= AV_CODEC_FLAG_LOW_DELAY;
    if (avcodec_open2(ctx, codec, NULL) < 0) { avcodec_free_context(&ctx); return 0; }
    pkt = av_packet_alloc();
    frame = av_frame_alloc();
    return 1;
}

/* One access unit in; the picture as I420 in pixels. Non-zero when a picture came out. */
int native_decode_frame(uint8_t *data, int length, uint8_t *pixels, int *width, int *height, int update_sps_pps)
{
    (void)update_sps_pps;
    if (!ctx) return 0;
    pkt->data = data;
    pkt->size = length;
    if (avcodec_send_packet(ctx, pkt) < 0) return 0;
    if (avcodec_receive_frame(ctx, frame) < 0) return 0;
    int w = frame->width, h = frame->height;
    for (int plane = 0; plane < 3; plane++) {
        int pw = plane ? w / 2 : w, ph = plane ? h / 2 : h;
        for (int y = 0; y < ph; y++) {
            memcpy(pixels, frame->data[plane] + y * frame->linesize[plane], pw);
            pixels += pw;
        }
    }
    *width = w;
    *height = h;
    av_frame_unref(frame);
    return 1;
}

void native_use_default_image(int enable) { use_default_image = enable; }
void native_set_generate_preview_enable(int enable) { generate_preview = enable; }
void native_set_flip_enable(int enable) { flip = enable; }
