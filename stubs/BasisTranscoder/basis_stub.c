/*
 * Stand-in for the native Basis Universal transcoder library (MicrosoftGeospatialDecompressionNative), which is not
 * shipped and has no package. It exports BASIS_Transcode with the same signature and calling convention, checks what
 * it is given (the .basis file header, the slice descriptions and the sizes, the target format) and answers with the
 * transcoder's result codes (TranscodeResult in the C# code). It holds no transcoder: it never writes pixels, and
 * input that passes every check is answered with BASIS_TRANSCODE_MAIN_TRANSCODE_LABEL (transcoding the level failed).
 * Built into libMicrosoftGeospatialDecompressionNative.so by tests/Program.Tests/Program.Tests.csproj.
 */
#include <stdint.h>

enum
{
    NOT_SUPPORTED = 1,
    INVALID_DATA = 2,
    DATA_SIZE_ERROR = 3,
    DATA_MORE_THAN_EXPECTED = 4,
    DATA_LESS_THAN_EXPECTED = 5,
    BAD_WIDTH = 6,
    BAD_HEADER = 7,
    INIT_LEVEL_DESC = 8,
    MAIN_TRANSCODE_LABEL = 9
};

/* basis_file_header: 77 bytes, little-endian packed fields; a slice description is 23 bytes. */
#define HEADER_SIZE 77u
#define SLICE_DESC_SIZE 23u

static uint32_t read_le(const uint8_t *p, int bytes)
{
    uint32_t value = 0;
    while (bytes--)
        value = value << 8 | p[bytes];
    return value;
}

/* BasisFormat values known to the C# side. */
static int is_known_format(int format)
{
    switch (format)
    {
    case 0: case 1: case 2: case 3: case 6: case 9: case 10: case 11: case 13: case 14: case 22:
        return 1;
    default:
        return 0;
    }
}

int BASIS_Transcode(const uint8_t *basis, int size, int target, uint8_t *dst, int32_t *transcoded_size)
{
    if (basis == 0 || size <= 0 || dst == 0 || transcoded_size == 0)
        return INVALID_DATA;
    *transcoded_size = 0;
    if ((uint32_t)size < HEADER_SIZE)
        return DATA_LESS_THAN_EXPECTED;
    /* m_sig is ('B' << 8) | 's', m_header_size the header's own size. */
    if (read_le(basis, 2) != 0x4273u || read_le(basis + 4, 2) != HEADER_SIZE)
        return BAD_HEADER;

    uint32_t total = HEADER_SIZE + read_le(basis + 8, 4); /* m_data_size */
    if (total > (uint32_t)size)
        return DATA_LESS_THAN_EXPECTED;
    if (total < (uint32_t)size)
        return DATA_MORE_THAN_EXPECTED;

    uint32_t slices = read_le(basis + 14, 3);      /* m_total_slices */
    uint32_t slice_desc = read_le(basis + 65, 4);  /* m_slice_desc_file_ofs */
    if (slices == 0 || slice_desc < HEADER_SIZE || slice_desc + (uint64_t)slices * SLICE_DESC_SIZE > total)
        return INIT_LEVEL_DESC;

    for (uint32_t i = 0; i < slices; i++)
    {
        const uint8_t *desc = basis + slice_desc + i * SLICE_DESC_SIZE;
        if (read_le(desc + 5, 2) == 0 || read_le(desc + 7, 2) == 0) /* m_orig_width, m_orig_height */
            return BAD_WIDTH;
        if ((uint64_t)read_le(desc + 13, 4) + read_le(desc + 17, 4) > total) /* m_file_ofs, m_file_size */
            return DATA_SIZE_ERROR;
    }

    if (!is_known_format(target))
        return NOT_SUPPORTED;
    return MAIN_TRANSCODE_LABEL;
}
