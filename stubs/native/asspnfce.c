/*
 * Stand-in for asspnfce.dll, the NFC-e thermal printer / cash drawer library (loaded by Mono
 * as libasspnfce.so). Nothing goes to a device: each call appends one readable line to a spool
 * file, named by the environment variable ASSPNFCE_SPOOL (read at every call), or
 * /tmp/asspnfce.spool when it is unset or empty. The drawer state lives in the process.
 * Returns 1 on success and 0 on failure (the spool file cannot be written, or a bad argument).
 * Strings are NUL-terminated UTF-8 char*; Versao's result is malloc'ed (Mono frees it).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define VERSAO_STANDIN "asspnfce stand-in 1.0"

static int gaveta_aberta = 0;

static const char *spool_path(void)
{
    const char *p = getenv("ASSPNFCE_SPOOL");
    return (p != NULL && p[0] != '\0') ? p : "/tmp/asspnfce.spool";
}

static FILE *spool_abre(void)
{
    return fopen(spool_path(), "a");
}

static int spool_fecha(FILE *f)
{
    return fclose(f) == 0 ? 1 : 0;
}

/* Writes s on one line: CR and LF become the two characters \r and \n. */
static void spool_texto(FILE *f, const char *s)
{
    if (s == NULL)
        return;
    for (; *s != '\0'; s++)
    {
        if (*s == '\n')
            fputs("\\n", f);
        else if (*s == '\r')
            fputs("\\r", f);
        else
            fputc(*s, f);
    }
}

int ImprimeTexto(const char *buffer)
{
    FILE *f;
    if (buffer == NULL)
        return 0;
    f = spool_abre();
    if (f == NULL)
        return 0;
    fputs("TEXTO: ", f);
    spool_texto(f, buffer);
    fputc('\n', f);
    return spool_fecha(f);
}

int Pula_Linhas(int Linhas)
{
    FILE *f;
    if (Linhas < 0)
        return 0;
    f = spool_abre();
    if (f == NULL)
        return 0;
    fprintf(f, "PULA_LINHAS: %d\n", Linhas);
    return spool_fecha(f);
}

int CortaPapel(void)
{
    FILE *f = spool_abre();
    if (f == NULL)
        return 0;
    fputs("CORTA_PAPEL\n", f);
    return spool_fecha(f);
}

int AcionaGaveta(void)
{
    FILE *f = spool_abre();
    if (f == NULL)
        return 0;
    gaveta_aberta = 1;
    fputs("GAVETA: ABERTA\n", f);
    return spool_fecha(f);
}

/* 1 = drawer open, 0 = closed. */
int GavetaStatus(void)
{
    FILE *f = spool_abre();
    if (f != NULL)
    {
        fprintf(f, "GAVETA_STATUS: %d\n", gaveta_aberta);
        fclose(f);
    }
    return gaveta_aberta;
}

int ImprimeDanfeNFCe(const char *pathXML, const char *pathPDF, const char *nProtDpec, int tipoImp, int formSeguranca)
{
    FILE *f;
    if (pathXML == NULL)
        return 0;
    f = spool_abre();
    if (f == NULL)
        return 0;
    fputs("DANFE_NFCE: xml=", f);
    spool_texto(f, pathXML);
    fputs(" pdf=", f);
    spool_texto(f, pathPDF);
    fputs(" nProtDpec=", f);
    spool_texto(f, nProtDpec);
    fprintf(f, " tipoImp=%d formSeguranca=%d\n", tipoImp, formSeguranca ? 1 : 0);
    return spool_fecha(f);
}

/* Records the request only; no QR code image is written to path. */
int GravaQrCodeEmArquivo(const char *textoQrcode, const char *path)
{
    FILE *f;
    if (textoQrcode == NULL || path == NULL)
        return 0;
    f = spool_abre();
    if (f == NULL)
        return 0;
    fputs("QRCODE: arquivo=", f);
    spool_texto(f, path);
    fputs(" texto=", f);
    spool_texto(f, textoQrcode);
    fputc('\n', f);
    return spool_fecha(f);
}

char *Versao(void)
{
    FILE *f = spool_abre();
    if (f != NULL)
    {
        fputs("VERSAO: " VERSAO_STANDIN "\n", f);
        fclose(f);
    }
    return strdup(VERSAO_STANDIN);
}
