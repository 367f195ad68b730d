// The FunPlayLove and Homepage Slider tabs, one rich-text editor per li of a stored page's ol.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync } from 'node:fs';
import { openAdmin } from './helpers/host.mjs';

const BLUE = 'rgb(2, 42, 255)';
let host, page, errors, close;
before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  await page.waitForSelector('#TelteTixTabs');
});
after(() => close?.());

async function storedPage(name) {
  const r = await fetch(new URL('/wp-content/plugins/nsb/app/WpPost.php', host.url),
    { method: 'POST', body: new URLSearchParams({ Data: JSON.stringify({ get: name }) }) });
  return (await r.json()).content;
}

// Opens the tab, retypes the text of editor `index`, watches the Save button, saves through the popup
// and returns the stored page next to the seed with that li changed.
async function editAndSave(tab, list, labels, index, pageName, text) {
  await page.click(`a[href="#${tab}"]`);
  const headers = page.locator(`#${list} > h3`);
  await page.waitForFunction((sel) => jQuery(sel).length && jQuery(sel).get().every((t) => tinyMCE.get(t.id)?.initialized),
    `#${list} textarea`, { timeout: 20000 });
  assert.deepEqual(await headers.allTextContents(), labels);
  const save = page.locator(`#${tab} div.SaveBtn button`);
  await page.waitForTimeout(800);
  assert.notEqual(await save.evaluate((b) => getComputedStyle(b).color), BLUE, 'clean editors leave Save as it was');

  await headers.nth(index).click();
  await page.frameLocator(`#${list} > div:nth-of-type(${index + 1}) iframe`).locator('body').click();
  await page.keyboard.press('Control+A');
  await page.keyboard.type(text);
  await page.waitForFunction(([sel, blue]) => getComputedStyle(document.querySelector(sel)).color === blue,
    [`#${tab} div.SaveBtn button`, BLUE], { timeout: 3000 });

  await save.click();
  const pop = page.locator('div.PnxPop');
  assert.equal(await pop.evaluate((e) => jQuery(e).width()), 800);
  assert.ok((await pop.locator('div.NsbPopMsg').innerText()).includes(`<li>${text}</li>`), 'the popup shows the collected HTML');
  const put = page.waitForResponse((r) => /WpPost\.php/.test(r.url()) && decodeURIComponent(r.request().postData() ?? '').includes('"put"'));
  await pop.locator('button.PopOk').click();
  await put;
  await page.waitForFunction((sel) => !document.querySelector(sel), `#${tab} div.SaveBtn img`);

  let i = 0;
  const seed = readFileSync(new URL(`../stubs/WpHost/seed/pages/${pageName}.html`, import.meta.url), 'utf8');
  const expected = seed.replace(/<li>.*?<\/li>/g, (li) => (i++ === index ? `<li>${text}</li>` : li));
  return { stored: await storedPage(pageName), expected };
}

const days = Array.from({ length: 31 }, (_, i) => `day ${i + 1}`);
const slides = Array.from({ length: 10 }, (_, i) => `slide ${i + 1}`);

test('FunPlayLove: day 17 retyped turns Save blue, and Save stores it in the 17th li, the rest of the page kept', async () => {
  const r = await editAndSave('TabFunPlayLove', 'FunPlayLoveEdit', days, 16, 'funplaylove-slides', 'Day 17: Hop on one foot.');
  assert.match(r.stored, /<h2>Fun Play Love: a month of play<\/h2>[\s\S]*<ol>[\s\S]*<\/ol>\s*<p>Share your favourite day with us!<\/p>/);
  assert.equal(r.stored, r.expected);
});

test('without the editor library no editor is built, and Save keeps the stored list', async () => {
  const bare = await page.context().browser().newPage();
  await bare.route('**/tinymce.min.js', (r) => r.abort());
  await bare.goto(host.url);
  await bare.click('a[href="#TabFunPlayLove"]'); // its tinyMCE.init throws: tinyMCE is not defined
  await bare.click('a[href="#TabHomePageSlider"]');
  await bare.click('#TabHomePageSlider div.SaveBtn button');
  await bare.waitForTimeout(500);
  assert.equal(await bare.locator('div.PnxPop').count(), 0);
  assert.equal(await storedPage('homepage-slider'), readFileSync(new URL('../stubs/WpHost/seed/pages/homepage-slider.html', import.meta.url), 'utf8'));
  await bare.close();
});

test('Homepage Slider: the last of its 10 slides retyped and saved into the 10th li', async () => {
  const r = await editAndSave('TabHomePageSlider', 'HomePageSliderEdit', slides, 9, 'homepage-slider', 'Come find us uptown');
  assert.equal(r.stored, r.expected);
  assert.deepEqual(errors, []);
});
