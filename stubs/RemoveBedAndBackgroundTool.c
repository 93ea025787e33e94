/* TEMPORARY skeleton */
int Removed_CTImgBed(void) { return 1; }
int Removed_CTImgBed_GetMask(void) { return 1; }
