/*
 * Stand-in for asx.dll, the product's licence library (loaded by Mono as libasx.so).
 * ValidaLicenca never grants a licence: it returns 0 (false) for any arguments.
 * ValidaRespTec accepts only an Id Token of exactly six digits.
 * bool is marshalled as a 4-byte int and strings as NUL-terminated UTF-8 char*.
 */

int ValidaLicenca(int cProd, const char *xProd, const char *dtHoje, const char *chvprm, const char *cnpj)
{
    (void)cProd;
    (void)xProd;
    (void)dtHoje;
    (void)chvprm;
    (void)cnpj;
    return 0;
}

int ValidaRespTec(const char *chave)
{
    int i;
    if (chave == 0)
        return 0;
    for (i = 0; i < 6; i++)
    {
        if (chave[i] < '0' || chave[i] > '9')
            return 0;
    }
    return chave[6] == '\0' ? 1 : 0;
}
